// Stands in for FFImageLoading.Transformations, which GalveTor's HomePage imports; no transformation is applied by the callers.
namespace FFImageLoading.Transformations
{
    public interface ITransformation
    {
        string Key { get; }
    }
}
