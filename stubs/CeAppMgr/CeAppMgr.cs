// Stand-in for ActiveSync's application manager, a host program that can't be had here.
// With no argument it registers its own path under App Paths, as ActiveSync's setup would.
// With the path of an .ini it reads the file and prints the component and the CAB files that
// it would put on the device; it talks to no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace CeAppMgr
{
    public static class Program
    {
        const string APP_PATH_KEY = @"Software\microsoft\windows\currentversion\app paths\ceappmgr.exe";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                string path = Assembly.GetExecutingAssembly().Location;
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(APP_PATH_KEY))
                    key.SetValue(null, path);
                Console.WriteLine("CeAppMgr: registered " + path);
                return 0;
            }
            if (!File.Exists(args[0]))
            {
                Console.Error.WriteLine("CeAppMgr: cannot find " + args[0]);
                return 1;
            }

            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string section = "";
            foreach (string raw in File.ReadAllLines(args[0]))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("["))
                    section = line.Trim('[', ']');
                else if (eq > 0)
                    values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }

            string component;
            if (!values.TryGetValue("CEAppManager.Component", out component))
            {
                Console.Error.WriteLine("CeAppMgr: no component in " + args[0]);
                return 1;
            }
            string cabs;
            values.TryGetValue(component + ".CabFiles", out cabs);
            Console.WriteLine("CeAppMgr: would install " + component + " on the device");
            foreach (string cab in (cabs ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                Console.WriteLine("CeAppMgr: CAB file " + cab.Trim());
            return 0;
        }
    }
}
