// Stand-in for the 1C driver database template installers, which these machines lack.
// The wizard embeds it under the three template installers' names; when run it appends its
// own file name and its arguments as a line to templates.log in the temp folder, and exits.
using System;
using System.IO;
using System.Reflection;

internal static class TemplateInstaller
{
    private static void Main(string[] args)
    {
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "templates.log"),
            Path.GetFileName(Assembly.GetEntryAssembly().Location) + " " + string.Join(" ", args) + Environment.NewLine);
    }
}
