// Stand-in for the wireless adapter's COM library and the adapter itself. It keeps the state of
// the machine's one adapter (index 0) in memory, shared by every WiFiClass; it touches no real
// network. Failures return codes above 0x70000000, as AdHoc expects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Linq;

namespace WiFiManLib
{
    public class WiFiClass
    {
        const int ERROR_BAD_ADAPTER = 0x70000001;
        const int ERROR_BAD_PROFILE = 0x70000002;
        const int ERROR_BAD_HANDLE = 0x70000003;
        const int ERROR_NOT_CONNECTED = 0x70000004;

        static readonly object adapterLock = new object();
        static string ip = OwnAddress();
        static string mask = "255.255.255.0";
        static string gateway = "";
        static int dhcp = 1;
        static readonly Dictionary<int, int> options = new Dictionary<int, int>();
        static int serviceStatus = 0;
        static readonly Dictionary<int, string> profiles = new Dictionary<int, string>();
        static int nextProfile = 1;
        static string appliedProfile;
        static string network;

        static string OwnAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(u => u.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(a))
                .Select(a => a.ToString())
                .DefaultIfEmpty("0.0.0.0").First();
        }

        public int EnumerateAdapters()
        {
            return 1;
        }

        public int SetAdapterOption(int adapter, int option, int value)
        {
            if (adapter != 0)
                return ERROR_BAD_ADAPTER;
            lock (adapterLock)
                options[option] = value;
            return 0;
        }

        public int SetAdapterIPInfo(int adapter, string ip, string mask, string gateway, int dhcp)
        {
            if (adapter != 0)
                return ERROR_BAD_ADAPTER;
            lock (adapterLock)
            {
                WiFiClass.ip = dhcp != 0 ? OwnAddress() : ip;
                WiFiClass.mask = mask;
                WiFiClass.gateway = gateway;
                WiFiClass.dhcp = dhcp;
            }
            return 0;
        }

        public int GetAdapterIPInfo(int adapter, ref string ip, ref string mask, ref string gateway, out int dhcp, int length)
        {
            dhcp = WiFiClass.dhcp;
            return GetAdapterCurrentIPInfo(adapter, ref ip, ref mask, ref gateway, length);
        }

        public int GetAdapterCurrentIPInfo(int adapter, ref string ip, ref string mask, ref string gateway, int length)
        {
            if (adapter != 0)
                return ERROR_BAD_ADAPTER;
            lock (adapterLock)
            {
                ip = WiFiClass.ip;
                mask = WiFiClass.mask;
                gateway = WiFiClass.gateway;
            }
            return 0;
        }

        public int LoadTmpProfileFromString(string profile)
        {
            string name;
            try
            {
                name = XDocument.Parse(profile).Root.Elements().First(e => e.Name.LocalName == "name").Value;
            }
            catch (Exception)
            {
                return ERROR_BAD_PROFILE;
            }
            lock (adapterLock)
            {
                profiles[nextProfile] = name;
                return nextProfile++;
            }
        }

        public int SetTmpProfileToAdapter(int profile, int adapter)
        {
            if (adapter != 0)
                return ERROR_BAD_ADAPTER;
            lock (adapterLock)
            {
                if (!profiles.ContainsKey(profile))
                    return ERROR_BAD_HANDLE;
                appliedProfile = profiles[profile];
            }
            return 0;
        }

        public int FreeTmpProfile(int profile)
        {
            lock (adapterLock)
                return profiles.Remove(profile) ? 0 : ERROR_BAD_HANDLE;
        }

        public int GetWIFIServiceStatus()
        {
            return serviceStatus;
        }

        public int SetWIFIServiceStatus(int status)
        {
            serviceStatus = status;
            return 0;
        }

        public int ConnectToNetwork(int adapter, string name)
        {
            if (adapter != 0)
                return ERROR_BAD_ADAPTER;
            lock (adapterLock)
            {
                if (appliedProfile != name)
                    return ERROR_BAD_PROFILE;
                network = name;
            }
            return 0;
        }

        public int GetCurrentNetworkName(int adapter, ref string name, int length)
        {
            if (adapter != 0)
                return ERROR_BAD_ADAPTER;
            if (network == null)
                return ERROR_NOT_CONNECTED;
            name = network;
            return 0;
        }

        public int DisconnectFromNetwork(int adapter)
        {
            if (adapter != 0)
                return ERROR_BAD_ADAPTER;
            network = null;
            return 0;
        }
    }
}
