using System.Net.NetworkInformation;
using System.Net.Sockets;
using VoiceHotKey.Exceptions;

namespace VoiceHotKey.Utils;

public static class ExceptionUtils
{
    /// <summary>
    /// Throws NoInternetConnectionException when a network failure comes from having no network at
    /// all rather than from the host.
    /// </summary>
    public static void EnsureHostReachable(Exception exception)
    {
        for (var e = exception; e != null; e = e.InnerException)
        {
            if (e is HttpRequestException or SocketException)
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    throw new NoInternetConnectionException(exception);
                }

                return;
            }
        }
    }
}
