// Stands in for FFImageLoading.Forms.Platform.CachedImageRenderer's start-up calls made by the Android head.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static bool FastRenderer { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            FastRenderer = enableFastRenderer ?? false;
            IsInitialized = true;
        }

        public static void InitImageViewHandler()
        {
            IsInitialized = true;
        }
    }
}
