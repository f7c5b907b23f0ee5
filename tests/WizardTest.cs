/*
 * A base fixture that gives each test a newly shown wizard form and no platform entry in the
 * registry. It also provides helpers that act as a user would: finding controls by name, clicking
 * buttons by their text, pumping the message loop while waiting, and answering message boxes.
 * Tests run one at a time because they all share the machine-wide platform registry key and files
 * in the temp folder.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using InstallWizard.Classes;
using InstallWizard.Controls;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallWizard.Tests
{
    /// <summary>
    /// Shows a new wizard with no platform installed, as the program's Main does,
    /// and drives it through its own controls.
    /// </summary>
    public abstract class WizardTest : IDisposable
    {
        protected const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Common.MOBILE_SMARTS_MSI_PRODUCT_ID;

        protected readonly SampleWizard.SampleWizard Form;
        protected readonly Wizard Wizard;

        protected WizardTest()
        {
            // The entry is removed before the form is created, so no platform left from an earlier
            // test is seen.
            RemovePlatform();
            Form = new SampleWizard.SampleWizard();
            Form.Show();
            Wizard = Find<Wizard>("wizardSample");
        }

        public void Dispose()
        {
            Form.Dispose();
            RemovePlatform();
        }

        protected static void RemovePlatform()
        {
            // With false, a key that does not exist raises no error.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
        }

        protected static void InstallPlatform(string version)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", "Mobile SMARTS");
                key.SetValue("DisplayVersion", version);
            }
        }

        protected static string InstalledValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey))
                return key == null ? null : (string)key.GetValue(name);
        }

        protected T Find<T>(string name) where T : Control
        {
            // The search covers all nested controls. Single throws when the name is missing or
            // appears more than once, which fails the test at once.
            return (T)Form.Controls.Find(name, true).Single();
        }

        protected string Page
        {
            get { return Wizard.SelectedPage.Name; }
        }

        protected void Click(string buttonText)
        {
            Wizard.Controls.OfType<Button>().Single(b => b.Text == buttonText).PerformClick();
            // This lets queued messages, such as callbacks invoked onto the form's thread, run
            // before the test checks the result.
            Application.DoEvents();
        }

        /// <summary>Goes from the Welcome page to the install-type page with the given delivery variant.</summary>
        protected void ToInstallType(string deliveryRadio)
        {
            Click("Далее >");
            Find<CheckBox>("checkIAgree").Checked = true;
            Click("Далее >");
            Find<RadioButton>(deliveryRadio).Checked = true;
            Click("Далее >");
            Assert.Equal("pageSelectInstallType", Page);
        }

        protected void WaitFor(Func<bool> condition)
        {
            // Polls for up to 30 seconds and pumps messages between checks so that work reported
            // through the form's thread can arrive. On timeout the assertion fails the test.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Answers the next message box as a user would, and returns its caption.</summary>
        protected Func<string> AnswerDialog(DialogResult answer)
        {
            string caption = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // The message box is modal and blocks the click that opened it. This tick runs
                // inside the box's own message loop and finds the box as the open modal form other
                // than the wizard.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form && f.Modal);
                if (dialog == null)
                    return;
                // The timer is disposed at once so the answer is given only once. Until then the
                // returned function yields null.
                timer.Dispose();
                caption = dialog.Text;
                dialog.DialogResult = answer;
            };
            timer.Start();
            return () => caption;
        }
    }
}
