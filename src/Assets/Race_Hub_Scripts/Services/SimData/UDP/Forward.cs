using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using QuavaVex.Services;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// Sends the LED events to the loopback port of the SimDataForwardPort setting, one UTF-8
    /// datagram "&lt;LED_EventNew&gt;=&lt;0 or 1&gt;" per change, for example "OSP=1".
    /// </summary>
    public static class Forward
    {
        private static readonly UdpClient Client = new UdpClient();

        public static void SendLedEvent(LED_EventNew ledEvent, bool state)
        {
            byte[] datagram = Encoding.UTF8.GetBytes($"{ledEvent}={(state ? 1 : 0)}");
            try
            {
                Client.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, SettingsManager.GetIntSetting(RaceHubSettingsInt.SimDataForwardPort)));
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }
    }
}
