/*
 * An empty event type with no data and a constructor that does nothing.
 */
namespace GalveTor
{
    public class CheckNetworkConnectivityEvent
    {
        public CheckNetworkConnectivityEvent()
        {
        }
    }
}
