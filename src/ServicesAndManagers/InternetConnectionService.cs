/*
 * Keeps a cached internet-connectivity flag and refreshes it on demand. The check resolves a
 * configured host, pings its first IPv4 address and, if that fails, downloads a test file and
 * compares its text. IsConnectedToInternet reruns the check when the cached value is stale. Awake
 * runs one check at startup. The setter mirrors each result into a serialized field on the
 * Instance, so Instance must exist before any check runs.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using QuavaVex.Services;
using JetBrains.Annotations;
using UnityEngine;

namespace ServicesAndManagers
{
    public class InternetConnectionService : SingletonMonoBehaviour<InternetConnectionService>
    {
        /// <summary>
        /// MinValue makes the first getter read trigger a check.
        /// </summary>
        private static DateTime _timeLastCheck = DateTime.MinValue;

        /// <summary>
        /// In milliseconds, passed to Ping.Send.
        /// </summary>
        [SerializeField] private int pingTimeout = 1000; //1 Second

        [SerializeField] private string addressToPing;

        /// <summary>
        /// Written only by the property setter, so the inspector shows the latest result.
        /// </summary>
        [SerializeField] [UsedImplicitly]
        private bool isConnected;

        private static bool _isConnectedToInternet;

        public static bool IsConnectedToInternet
        {
            // A true result is reused for one minute and a false one for only one second. For
            // example, a false result from 30 seconds ago triggers a new check, but a true one is
            // returned as is. The check runs synchronously on the calling thread.
            get
            {
                //Check every 1 minute
                if ((DateTime.Now - _timeLastCheck).TotalMinutes > 1 ||
                    _isConnectedToInternet == false && (DateTime.Now - _timeLastCheck).TotalSeconds > 1)
                {
                    CheckInternetConnectionState();
                }

                return _isConnectedToInternet;
            }
            private set
            {
                _isConnectedToInternet = value;
                Instance.isConnected = value;
            }
        }

        private void Awake()
        {
            CheckInternetConnectionState();
        }

        public static void CheckInternetConnectionState()
        {
            // The timestamp is set before any work, so a check that fails still starts the
            // throttle window.
            _timeLastCheck = DateTime.Now;

            IPHostEntry hostDns = null;
            IPAddress currentAddress = null;

            try
            {
                hostDns = Dns.GetHostEntry(Instance.addressToPing);
            }
            catch (Exception exception)
            {
                ErrorInformer.AddErrorMessage("Unable to resolve DNS host entry");
                ErrorInformer.AddException(exception);
                IsConnectedToInternet = false;
            }

            if (hostDns != null)
            {
                // Only IPv4 addresses are tried. Hosts with only IPv6 addresses fall through to
                // the download test.
                currentAddress = hostDns.AddressList.FirstOrDefault(x =>
                    x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            }

            // Marks the state as disconnected but goes on, so the download fallback below still
            // runs.
            if (currentAddress == null)
            {
                IsConnectedToInternet = false;
                ErrorInformer.AddMessageWithTrace(
                    "Unable to connect to internet - Didn't find IpV4 address to download site");
            }

            using Ping pingSender = new Ping();

            try
            {
                if (currentAddress != null)
                {
                    PingReply reply = pingSender.Send(currentAddress, Instance.pingTimeout);
                    // A successful reply sets the flag to true, and a timeout or any other status
                    // sets it to false.
                    IsConnectedToInternet = reply != null && reply.Status == IPStatus.Success;
                }
            }
            catch (Exception exception)
            {
                ErrorInformer.AddErrorMessage("Unable to connect to internet - Ping failed");
                ErrorInformer.AddException(exception);
                IsConnectedToInternet = false;
            }

            if (_isConnectedToInternet)
            {
                ErrorInformer.AddMessage("Connected to internet with Ping");
            }
            else
            {
                // Runs when the DNS lookup or the ping did not succeed. Only a body that exactly
                // matches the expected text sets the flag to true. Any other content leaves it
                // false.
                try
                {
                    using var myWebClient = new WebClient();

                    byte[] myDataBuffer =
                        myWebClient.DownloadData("https://download.example/racehub/InternetConnectionTest.txt");

                    // Retrieve the result 
                    if (Encoding.UTF8.GetString(myDataBuffer).Equals("Hej"))
                    {
                        IsConnectedToInternet = true;
                    }
                }
                catch (Exception exception)
                {
                    ErrorInformer.AddErrorMessage("Unable to connect to internet - File download unsuccessful");
                    ErrorInformer.AddException(exception);
                    IsConnectedToInternet = false;
                }

                if (_isConnectedToInternet)
                {
                    ErrorInformer.AddMessage("Connected to internet with File download");
                }
            }
        }
    }
}
