// Stands in for Xamarin.Essentials.Connectivity: the network state of this machine, read from its
// network interfaces; ConnectivityChanged is raised when the machine's addresses change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Both properties query the interfaces again on every read, and change events carry values
    /// read at the moment an address changes.
    /// </summary>
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        static event EventHandler<ConnectivityChangedEventArgs> changed;
        static bool listening;

        static IEnumerable<NetworkInterface> UpInterfaces =>
            NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);

        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = UpInterfaces.ToList();
                // Any non-loopback interface that is up yields Internet here, with no reachability
                // check, while the real Connectivity can report Local or ConstrainedInternet for
                // such a network.
                if (up.Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                    return NetworkAccess.Internet;
                return up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            UpInterfaces.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(ToProfile).Distinct().ToList();

        static ConnectionProfile ToProfile(NetworkInterface n)
        {
            switch (n.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211: return ConnectionProfile.WiFi;
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.GigabitEthernet:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx: return ConnectionProfile.Ethernet;
                case NetworkInterfaceType.Ppp:
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2: return ConnectionProfile.Cellular;
                default: return ConnectionProfile.Unknown;
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                changed += value;
                if (!listening)
                {
                    listening = true;
                    NetworkChange.NetworkAddressChanged += (s, e) => changed?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
                }
            }
            remove { changed -= value; }
        }
    }
}
