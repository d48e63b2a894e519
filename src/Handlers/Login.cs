/*
 * Identifies this machine by a network adapter's MAC address and logs in with it. GetMac reads WMI
 * adapter configurations. MacLogin builds a URL from logUrl, that address and clientId, and parses
 * the Forms.GetResult reply into a User. An empty address skips the request and returns null.
 */
using FileOnService.Defines;
using FileOnService.Models;

namespace FileOnService.Handlers
{
    class Login
    {
        //获取本机mac
        public string GetMac()
        {
            string strMac = string.Empty;
            System.Management.ManagementClass mcMyNetwork = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
            System.Management.ManagementObjectCollection moMyNetwork = mcMyNetwork.GetInstances();
            foreach (System.Management.ManagementObject moc in moMyNetwork)
            {

                // When several adapters are IP-enabled, each match overwrites strMac, so the last
                // one enumerated wins.
                if (moc["IPEnabled"].ToString() == "True")
                {
                    strMac = moc["MacAddress"].ToString();
                }
            }
            return strMac;
        }

        //一键登陆
        public User MacLogin()
        {

            User user = null;

            //mac
            string mac = GetMac();
            if (!string.IsNullOrEmpty(mac))
            {
                string url = string.Format("{0}/login/mac?mac={1}&clientId={2}", Vars.logUrl, mac, Vars.clientId);
                string jsonStr = Forms.GetResult(url);
                user = Forms.JsonToSingleT<User>(jsonStr);
            }
            return user;
        }

        
    }
}
