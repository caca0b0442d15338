/*
 * Reports network reachability by sending one ping to a fixed public host with a 3000 ms timeout,
 * returning true only for a Success reply; any exception is logged to debug output and gives
 * false.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace JalveLia.Internet
{
    public static class TLannenoInternetUtils
    {
        public static bool HasInternetConnection()
        {
            bool result = false;
            var ping = new Ping();
            try
            {
                // this will throw an exception if no Connection available
                PingReply reply = ping.Send("google.com", 3000);
                if (reply.Status == IPStatus.Success)
                    result = true;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
            return result;
        }
    }
}
