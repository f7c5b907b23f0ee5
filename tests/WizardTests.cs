/*
 * Tests of the wizard's own flow. They check the Welcome page at start, the license page that
 * enables Next only while the agreement is checked, the delivery variant deciding which install
 * types are shown, Cancel asking before it closes the form, and the Help button raising its event.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace InstallWizard.Tests
{
    public class WizardTests : WizardTest
    {
        [Fact]
        public void StartShowsTheWelcomePage()
        {
            Assert.Equal("Установка \"Mobile SMARTS: товарные драйвера\"", Form.Text);
            Assert.NotNull(Form.Icon);
            Assert.NotNull(Wizard.WelcomeImage);
            Assert.Equal("pageWelcome", Page);
            Assert.Equal("Mobile SMARTS: товарные драйвера", Wizard.SelectedPage.Title);
            Assert.False(Wizard.BackEnabled);
        }

        [Fact]
        public void LicenseShowsTheAgreementAndNextFollowsTheCheckBox()
        {
            Click("Далее >");
            Assert.Equal("pageLicense", Page);
            Assert.Contains("ЛИЦЕНЗИОННОЕ СОГЛАШЕНИЕ", Find<RichTextBox>("textLicense").Text);
            Assert.False(Wizard.NextEnabled);

            CheckBox agree = Find<CheckBox>("checkIAgree");
            agree.Checked = true;
            Assert.True(Wizard.NextEnabled);
            agree.Checked = false;
            Assert.False(Wizard.NextEnabled);
            // With the agreement unchecked, PerformClick on the disabled Next button does not
            // switch, so the page stays the same.
            Click("Далее >");
            Assert.Equal("pageLicense", Page);
        }

        [Fact]
        public void DeliveryVariantSetsTheInstallTypes()
        {
            // The standard delivery variant offers the server and client types and hides batch,
            // with the full type preselected. The mini variant below reverses this and preselects
            // batch.
            ToInstallType("radioShopStandard");
            Assert.True(Find<RadioButton>("radioInstallTypeServer").Visible);
            Assert.True(Find<RadioButton>("radioInstallTypeClient").Visible);
            Assert.False(Find<RadioButton>("radioInstallTypeBatch").Visible);
            Assert.True(Find<RadioButton>("radioInstallTypeFull").Checked);

            Click("< Назад");
            Assert.Equal("pageSelectShopKonfa", Page);
            Assert.False(Wizard.BackEnabled);
            Find<RadioButton>("radioShopMini").Checked = true;
            Click("Далее >");
            Assert.False(Find<RadioButton>("radioInstallTypeServer").Visible);
            Assert.False(Find<RadioButton>("radioInstallTypeClient").Visible);
            Assert.True(Find<RadioButton>("radioInstallTypeBatch").Checked);
        }

        [Fact]
        public void CancelAsksBeforeClosing()
        {
            // Answering No keeps the form open. The question's caption is the form's own title.
            Func<string> caption = AnswerDialog(DialogResult.No);
            Click("Отмена");
            Assert.Equal(Form.Text, caption());
            Assert.True(Form.Visible);

            // A Yes answer lets the Cancel event pass, so the wizard closes its form.
            AnswerDialog(DialogResult.Yes);
            Click("Отмена");
            Assert.False(Form.Visible);
        }

        [Fact]
        public void HelpRaisesHelp()
        {
            bool helped = false;
            Wizard.Help += delegate { helped = true; };
            // The button is found by its label, the Help text set in the Wizard constructor.
            Click("Справка");
            Assert.True(helped);
        }
    }
}
