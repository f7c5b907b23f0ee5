/*
 * Starts the application by running the SampleWizard form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace InstallWizard.SampleWizard
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new SampleWizard());
        }
    }
}
