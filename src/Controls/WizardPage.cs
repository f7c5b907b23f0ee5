/*
 * A panel that paints its own title and description, and repaints whenever the title, the
 * description or the style changes. Standard pages get a 64-pixel white header strip with the text
 * in it. Welcome and Finish pages are filled white and draw the parent wizard's welcome image down
 * the left side.
 */
using System.Drawing;
using System.Windows.Forms;

namespace InstallWizard.Controls
{
    public enum WizardPageStyle { Standard, Welcome, Finish }

    /// <summary>
    /// A page of the wizard: a header with the title and description, or for Welcome
    /// and Finish pages the wizard's welcome image with the title and description beside it.
    /// </summary>
    public class WizardPage : Panel
    {
        private string _title = "";
        private string _description = "";
        private WizardPageStyle _style = WizardPageStyle.Standard;

        public string Title
        {
            get { return _title; }
            set { _title = value; Invalidate(); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; Invalidate(); }
        }

        public WizardPageStyle Style
        {
            get { return _style; }
            set { _style = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle text;
            if (_style == WizardPageStyle.Standard)
            {
                e.Graphics.FillRectangle(Brushes.White, 0, 0, Width, 64);
                text = new Rectangle(16, 8, Width - 32, 56);
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.White, ClientRectangle);
                // The image is taken from the parent control, so a page that is not placed
                // directly in a Wizard draws no image.
                Wizard wizard = Parent as Wizard;
                if (wizard != null && wizard.WelcomeImage != null)
                    e.Graphics.DrawImage(wizard.WelcomeImage, 0, 0, 164, Height);
                text = new Rectangle(176, 16, Width - 188, Height - 32);
            }

            using (Font bold = new Font(Font, FontStyle.Bold))
                e.Graphics.DrawString(_title, bold, Brushes.Black, text);
            // The description goes below the bold title and is indented 8 pixels. It is 20 pixels
            // lower on a Standard header and 40 pixels lower on Welcome and Finish pages.
            text.Offset(8, _style == WizardPageStyle.Standard ? 20 : 40);
            e.Graphics.DrawString(_description, Font, Brushes.Black, text);
        }
    }
}
