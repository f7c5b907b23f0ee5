// Stand-in for the Windows Installer (msiexec), which these machines lack.
// "msiexec /i PACKAGE NAME=VALUE ..." reads the stand-in package (lines of NAME=VALUE naming
// ProductCode, ProductName and ProductVersion) and writes the product's "Uninstall" registry entry:
// DisplayName, DisplayVersion and the properties it was given.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

internal static class Msiexec
{
    private static int Main(string[] args)
    {
        if (args.Length < 2 || args[0] != "/i")
            return 1639; // invalid command line
        Dictionary<string, string> package = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(args[1]))
            AddProperty(package, line);

        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + package["ProductCode"]))
        {
            key.SetValue("DisplayName", package["ProductName"]);
            key.SetValue("DisplayVersion", package["ProductVersion"]);
            Dictionary<string, string> properties = new Dictionary<string, string>();
            for (int i = 2; i < args.Length; i++)
                AddProperty(properties, args[i]);
            foreach (KeyValuePair<string, string> property in properties)
                key.SetValue(property.Key, property.Value);
        }
        return 0;
    }

    private static void AddProperty(Dictionary<string, string> properties, string text)
    {
        int equals = text.IndexOf('=');
        if (equals > 0 && !text.StartsWith(";"))
            properties[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
    }
}
