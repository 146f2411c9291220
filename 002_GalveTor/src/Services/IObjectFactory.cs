using System.Threading.Tasks;

namespace GalveTor.Services
{
    /// <summary>
    /// Builds (once) the PurchaseManager wired to the platform billing client.
    /// </summary>
    public interface IObjectFactory
    {
        Task<PurchaseManager> GetPurchaseManager();
    }
}
