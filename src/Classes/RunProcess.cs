using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace InstallWizard.Classes
{
    /// <summary>Runs an installer and tells the wizard when it ends.</summary>
    public class RunProcess
    {
        private readonly SampleWizard.SampleWizard _owner;

        public RunProcess(SampleWizard.SampleWizard owner)
        {
            _owner = owner;
        }

        public void StartProc(string file, string arguments)
        {
            Start(file, arguments, false);
        }

        /// <summary>
        /// Runs the file with each parameter as NAME=VALUE, or its bare value when the name is empty;
        /// a Windows Installer package runs through msiexec.
        /// </summary>
        public void StartProc(string file, List<KeyValuePair<string, string>> parameters, bool waitForExit)
        {
            List<string> arguments = new List<string>();
            foreach (KeyValuePair<string, string> parameter in parameters)
                arguments.Add(parameter.Key == "" ? parameter.Value : parameter.Key + "=" + parameter.Value);
            Start(file, string.Join(" ", arguments), waitForExit);
        }

        public static void OpenPage(string url, string arguments)
        {
            Process.Start(url + arguments);
        }

        private void Start(string file, string arguments, bool waitForExit)
        {
            Process process = new Process();
            process.StartInfo.FileName = file;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            if (Path.GetExtension(file).Equals(".msi", StringComparison.OrdinalIgnoreCase))
            {
                process.StartInfo.FileName = "msiexec.exe";
                process.StartInfo.Arguments = "/i \"" + file + "\" " + arguments;
            }

            process.EnableRaisingEvents = true;
            process.Exited += delegate(object sender, EventArgs e)
            {
                // The wizard hears of the end on its own thread, after what it is doing now;
                // a wizard that has closed meanwhile hears nothing.
                try
                {
                    _owner.BeginInvoke(new EventHandler(_owner.ProcessEnd), sender, e);
                }
                catch (InvalidOperationException)
                {
                }
            };
            process.Start();
            if (waitForExit)
                process.WaitForExit();
        }
    }
}
