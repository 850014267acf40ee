using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace ClientUtilities
{
    public static class NetworkHelper
    {
        /// <summary>
        /// Tells whether a network other than loopback is up. Returns 0, or the negative error
        /// code when the interfaces cannot be read.
        /// </summary>
        public static int GetIsConnectedToInternet(out bool isConnected)
        {
            isConnected = false;
            try
            {
                isConnected = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                return 0;
            }
            catch (Exception ex)
            {
                return ex.HResult < 0 ? ex.HResult : -1;
            }
        }
    }
}
