// Stands in for Plugin.Connectivity (CrossConnectivity): connected when Xamarin.Essentials.Connectivity
// (this machine's network interfaces) reports any network.
namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected => global::Xamarin.Essentials.Connectivity.NetworkAccess != global::Xamarin.Essentials.NetworkAccess.None;
    }
}
