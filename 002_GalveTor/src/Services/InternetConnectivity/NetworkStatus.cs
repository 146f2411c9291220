/*
 * Enums for connection quality and connection type, plus the stability-change event handler
 * delegate.
 */
namespace GalveTor.Services.InternetConnectivity
{
    public enum NetworkStatus
    {
        None,
        Poor,
        Good
    }

    public enum NetworkType
    {
        Unknown,
        WiFi,
        Cell
    }

    public delegate void NetworkStabilityChangedEventHandler(object sender, NetworkStabilityChangedEventArgs e);
}
