/*
 * A user control that keeps an ordered list of pages, shows exactly one of them at a time and
 * moves between them with the Back and Next buttons. Every move goes through SwitchTo. It raises
 * BeforeSwitchPages, where a handler can cancel the move or send it to another index, then
 * ShowPage updates page visibility and button states, and then AfterSwitchPages reports the page
 * left and the page actually shown. On a Finish page the Cancel button reads OK and raises Finish
 * instead of Cancel. Either way the hosting form closes unless a Cancel handler vetoes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace InstallWizard.Controls
{
    /// <summary>
    /// Holds the wizard's pages above a row of buttons: Help, Back, Next and Cancel
    /// (OK on a Finish page).
    /// </summary>
    public class Wizard : UserControl
    {
        public delegate void BeforeSwitchPagesEventHandler(object sender, BeforeSwitchPagesEventArgs e);
        public delegate void AfterSwitchPagesEventHandler(object sender, AfterSwitchPagesEventArgs e);

        public class BeforeSwitchPagesEventArgs : CancelEventArgs
        {
            public BeforeSwitchPagesEventArgs(int oldIndex, int newIndex)
            {
                OldIndex = oldIndex;
                NewIndex = newIndex;
            }

            public int OldIndex { get; private set; }
            /// <summary>
            /// This property can be set so that a BeforeSwitchPages handler can send the wizard to
            /// a different page than the button asked for, for example to skip one. SwitchTo shows
            /// whatever index is left here, with no range check.
            /// </summary>
            public int NewIndex { get; set; }
        }

        public class AfterSwitchPagesEventArgs : EventArgs
        {
            public AfterSwitchPagesEventArgs(int oldIndex, int newIndex)
            {
                OldIndex = oldIndex;
                NewIndex = newIndex;
            }

            public int OldIndex { get; private set; }
            public int NewIndex { get; private set; }
        }

        public event BeforeSwitchPagesEventHandler BeforeSwitchPages;
        public event AfterSwitchPagesEventHandler AfterSwitchPages;
        public event CancelEventHandler Cancel;
        public event EventHandler Finish;
        public event EventHandler Help;

        /// <summary>True while a switch goes back.</summary>
        public bool backfeed;

        private readonly List<WizardPage> _pages = new List<WizardPage>();
        private readonly Button _buttonHelp = new Button();
        private readonly Button _buttonBack = new Button();
        private readonly Button _buttonNext = new Button();
        private readonly Button _buttonCancel = new Button();
        /// <summary>
        /// This is the index into _pages of the shown page. It starts at 0, so OnLoad shows the
        /// first page, and SelectedPage needs at least one page.
        /// </summary>
        private int _selectedIndex;

        public Wizard()
        {
            AddButton(_buttonHelp, "Справка", 8, delegate { if (Help != null) Help(this, EventArgs.Empty); });
            // Back has no lower-bound check of its own. ShowPage keeps the button disabled on the
            // first page.
            AddButton(_buttonBack, "< Назад", 213, delegate { SwitchTo(_selectedIndex - 1); });
            AddButton(_buttonNext, "Далее >", 288, delegate { Next(); });
            AddButton(_buttonCancel, "Отмена", 379, delegate { OnCancelClick(); });
            _buttonHelp.Visible = false;
        }

        public List<WizardPage> Pages
        {
            get { return _pages; }
        }

        public WizardPage SelectedPage
        {
            get { return _pages[_selectedIndex]; }
        }

        public bool NextEnabled
        {
            get { return _buttonNext.Enabled; }
            set { _buttonNext.Enabled = value; }
        }

        public bool BackEnabled
        {
            get { return _buttonBack.Enabled; }
            set { _buttonBack.Enabled = value; }
        }

        public bool HelpVisible
        {
            get { return _buttonHelp.Visible; }
            set { _buttonHelp.Visible = value; }
        }

        public Image WelcomeImage { get; set; }

        public void Next()
        {
            // Past the last page this does nothing. For example, with 5 pages on index 4, no
            // switch happens and no event is raised.
            if (_selectedIndex + 1 < _pages.Count)
                SwitchTo(_selectedIndex + 1);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowPage(_selectedIndex);
        }

        private void AddButton(Button button, string text, int left, EventHandler click)
        {
            button.Text = text;
            // All the buttons share one row at y 309 with a size of 75 by 23 and differ only in
            // their left offset.
            button.SetBounds(left, 309, 75, 23);
            button.Click += click;
            Controls.Add(button);
        }

        private void SwitchTo(int newIndex)
        {
            // This is set before the event so that BeforeSwitchPages handlers can read the
            // direction. For example, Back from index 3 to 2 sets it to true.
            backfeed = newIndex < _selectedIndex;
            BeforeSwitchPagesEventArgs before = new BeforeSwitchPagesEventArgs(_selectedIndex, newIndex);
            if (BeforeSwitchPages != null)
                BeforeSwitchPages(this, before);
            if (before.Cancel)
                return;

            // The old index is saved before ShowPage overwrites _selectedIndex. That way
            // AfterSwitchPages gets the page left and the page shown, which can differ from the
            // one requested when a handler changed NewIndex.
            int oldIndex = _selectedIndex;
            ShowPage(before.NewIndex);
            if (AfterSwitchPages != null)
                AfterSwitchPages(this, new AfterSwitchPagesEventArgs(oldIndex, _selectedIndex));
        }

        private void ShowPage(int index)
        {
            _selectedIndex = index;
            for (int i = 0; i < _pages.Count; i++)
                _pages[i].Visible = i == index;
            // The button states are recomputed from the page's position on every switch, which
            // overwrites any earlier NextEnabled or BackEnabled setting. A handler that needs
            // other states must set them after the switch.
            bool finish = _pages[index].Style == WizardPageStyle.Finish;
            _buttonBack.Enabled = index > 0;
            _buttonNext.Enabled = index + 1 < _pages.Count;
            _buttonCancel.Text = finish ? "OK" : "Отмена";
        }

        private void OnCancelClick()
        {
            // On a Finish page the close is not asked about, and Finish handlers cannot stop it.
            if (SelectedPage.Style == WizardPageStyle.Finish)
            {
                if (Finish != null)
                    Finish(this, EventArgs.Empty);
            }
            else
            {
                CancelEventArgs e = new CancelEventArgs();
                if (Cancel != null)
                    Cancel(this, e);
                if (e.Cancel)
                    return;
            }

            // FindForm gives null when the control is not on a form, and then nothing closes.
            Form form = FindForm();
            if (form != null)
                form.Close();
        }
    }
}
