/*
 * Switches the first wireless adapter into a temporary ad hoc network and back, through a
 * WiFiClass COM object held for the object's lifetime. Start enumerates adapters, sets an adapter
 * option, applies a profile loaded from the app resources, optionally saves the current IP
 * settings and applies a fixed address, makes sure the wireless service runs, then connects to
 * "i-Clickr". End reverses this: it optionally restores the saved IP settings, disconnects if
 * still on "i-Clickr", and sets the adapter option again. Both calls should get the same
 * use_static_ip value, since only Start with true fills the saved fields that End replays.
 * Failures store a message in last_err and return false or null.
 */
using System;
using WiFiManLib;

namespace iClicker
{
    public class AdHoc
    {
        const string ADHOC_IP = "192.168.161.1";
        const string ADHOC_MASK = "255.255.255.0";
        /// <summary>
        /// Any WiFiClass return greater than this value is treated as an error; values at or below
        /// it are results, such as an adapter count or a profile handle.
        /// </summary>
        const int ERROR_OFFSET = 0x70000000;

        WiFiManLib.WiFiClass wf;        // COM object
        string ip_save;
        string mask_save;
        string gateway_save;
        int dhcp_save;

        /// <summary>
        /// Holds the message of the most recent failure and is never cleared on success, so read it
        /// only after a false or null return.
        /// </summary>
        public string last_err;
        
        public AdHoc()
        {
            // create the wifi object
            wf = new WiFiManLib.WiFiClass();
            last_err = "";
        }
        
        ~AdHoc()
        {
        }

        public string GetWirelessIP()
        {
            // Each buffer is pre-filled with 80 spaces, matching the length passed as the last
            // argument, so the COM call has room to write into it.
            string ip = new string(' ', 80);
            string mask = new string(' ', 80);
            string gateway = new string(' ', 80);
            
            int status = wf.GetAdapterCurrentIPInfo(0, ref ip, ref mask, ref gateway, 80);
            if (status > ERROR_OFFSET)
            {
                last_err = "Unable to obtain wireless info";
                return null;
            }
            else return ip;
        }

        public void SaveIPInfo()
        {
            // get the current ip info
            ip_save = new string(' ', 80);
            mask_save = new string(' ', 80);
            gateway_save = new string(' ', 80);
            // The out parameter overwrites this value; RestoreIPInfo later replays all four saved
            // values unchanged.
            dhcp_save = 1;
            wf.GetAdapterIPInfo(0, ref ip_save, ref mask_save, ref gateway_save, out dhcp_save, 80);
        }

        public void RestoreIPInfo()
        {
            wf.SetAdapterIPInfo(0, ip_save, mask_save, gateway_save, dhcp_save);
        
        }


        public Boolean Start(Boolean use_static_ip)
        {
            int status;

            // enumerate the adapters
            int adapters = wf.EnumerateAdapters();
            if (adapters == 0 || adapters > ERROR_OFFSET)
            {
                last_err = "Cannot find compatible wireless adapter.";
                return false;
            }

            // set the mode to normal
            status = wf.SetAdapterOption(0, 3, 0);
            if (status > ERROR_OFFSET)
            {
                last_err = "Cannot set adapter to normal mode.";
                return false;
            }

            // load the profile
            int profile = wf.LoadTmpProfileFromString(Properties.Resources.iClickrAdHoc);
            if (profile > ERROR_OFFSET)
            {
                last_err = "Cannot load wireless profile";
                return false;
            }

            // apply the profile
            status = wf.SetTmpProfileToAdapter(profile, 0);
            if (status > ERROR_OFFSET)
            {
                last_err = "Cannot set wireless profile";
                wf.FreeTmpProfile(profile);
                return false;
            }
            // The temporary profile is freed on both the failure path above and the success path
            // here once it has been applied.
            wf.FreeTmpProfile(profile);
           
            // set the ip and mask
            if (use_static_ip)
            {
                // Saving comes before the fixed address is set, so RestoreIPInfo can return the
                // adapter to its earlier settings; the saved values stay in place even if Start
                // fails afterwards.
                SaveIPInfo();
                // The ad hoc address is passed as both address and gateway, and 0 goes in the slot
                // that SaveIPInfo reads into dhcp_save.
                status = wf.SetAdapterIPInfo(0, ADHOC_IP, ADHOC_MASK, ADHOC_IP, 0);
                if (status > ERROR_OFFSET)
                {
                    last_err = "Cannot set adapter IP data.";
                    return false;
                }
            }

            // start the wifi service
            int wifi_status = wf.GetWIFIServiceStatus();
            if (wifi_status > ERROR_OFFSET)
            {
                last_err = "Cannot get wireless service status";
                return false;
            }

            // A status of 0 is taken to mean the service is stopped, and only then is it started
            // with 1.
            if (wifi_status == 0)
            {
                wifi_status = wf.SetWIFIServiceStatus(1);
                if (wifi_status > ERROR_OFFSET)
                {
                    last_err = "Cannot start wireless service";
                    return false;
                }
            }

            // connect to the network
            wf.ConnectToNetwork(0, "i-Clickr");

            return true;
        }

        public Boolean End(Boolean use_static_ip)
        {
            int status;

            // enumerate the adapters
            int adapters = wf.EnumerateAdapters();
            if (adapters == 0 || adapters > ERROR_OFFSET)
            {
                last_err = "Cannot find compatible wireless adapter.";
                return false;
            }

            // restore the ip and mask
            if (use_static_ip)
            {
                RestoreIPInfo();
                // Waits two seconds after restoring the IP settings before the network name is
                // queried.
                System.Threading.Thread.Sleep(2000);
            }
            
            // open connection?
            string name = "                               ";
            status = wf.GetCurrentNetworkName(0, ref name, 20);
            // Disconnects only when the query succeeded with status 0 and the name matches
            // exactly, so any other network is left connected.
            if (status == 0 && name == "i-Clickr")
                wf.DisconnectFromNetwork(0);
            
            // set the mode to normal
            status = wf.SetAdapterOption(0, 3, 2);
            if (status > ERROR_OFFSET)
            {
                last_err = "Cannot set adapter to normal mode.";
                return false;
            }

            return true;
        }
    }
}
