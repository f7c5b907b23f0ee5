/*
 * Runs a WinForms install wizard. The user accepts the license, picks a driver edition and an
 * install type, gets the platform MSI installed, and on Finish the chosen database template is
 * installed silently. Page changes go through the wizard's BeforeSwitchPages and AfterSwitchPages
 * events, which dispatch by page index to per-page helpers, so the pages enum must match the order
 * of wizardSample.Pages. The platform check is cached in checkMSIPlatformAndVersion and may run an
 * update check on a worker thread. A missing platform is downloaded with WebClient or taken from a
 * local copy, then run through RunProcess. Background results return to the UI thread through
 * Invoke, and endDialog decides whether closing asks for confirmation.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using InstallWizard.Controls;
using System.Resources;
using InstallWizard.Classes;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Collections.Generic;
using Alnotor.Infrastructure;

namespace InstallWizard.SampleWizard
{
	/// <summary>
	/// Summary description for Wizard.
	/// </summary>
	public class SampleWizard : Form
	{
        /// <summary>
        /// IsLocalMSServerInstalled compares this exact name against every installed Windows
        /// service name, so a local server counts as present only on an exact match.
        /// </summary>
        private const string DEFAULT_WIN_SERVICE_NAME = "Mobile SMARTS Сервер";
        private CheckBox checkIAgree;
		protected InstallWizard.Controls.WizardPage pageLicense;
		protected InstallWizard.Controls.WizardPage pageFinish;
		protected InstallWizard.Controls.WizardPage pageWelcome;
		protected InstallWizard.Controls.Wizard wizardSample;
        private ImageList iconAppsList;
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RichTextBox textLicense;
        protected InstallWizard.Controls.WizardPage pageMobileSmartsOnline;
        private GroupBox groupBoxMSOnline;
        private Label lblMSSetupOnlineStatus;
        private ProgressBar progressBarDownloadMS;
        private Button btnResetDownloadMobileSmarts;
        protected WizardPage pageSelectShopKonfa;
        private GroupBox grpSelectKonfa;
        protected RadioButton radioShopStandard;
        protected RadioButton radioShopMini;
        protected InstallWizard.Controls.WizardPage pageSelectInstallType;
        private GroupBox grpSelectPlatformInstallType;
        private RadioButton radioInstallTypeServer;
        private RadioButton radioInstallTypeClient;
        protected RadioButton radioButtonProf;
        private RadioButton radioInstallTypeBatch;
        private RadioButton radioInstallTypeFull;

        /// <summary>
        /// Wizard page indexes. The values must stay in the same order as the Pages.AddRange call
        /// in InitializeComponent, because the handlers cast e.OldIndex and e.NewIndex to this enum
        /// and write it back into e.NewIndex. For example, Finish is 5, the sixth page added.
        /// </summary>
        private enum pages { Welcome, License, SelectProductType, SelectInstallType, MobileSMARTS, Finish };
        /// <summary>
        /// Cached result of IsMSPlatformInstalled. Null means not yet checked. A stored true or
        /// false is returned as is until an availability-only check resets it to null.
        /// </summary>
        private bool? checkMSIPlatformAndVersion = null;

        /// <summary>
        /// Worker thread that checks whether the platform is installed when the online page is
        /// shown. It is kept in a field so that re-entering the page while it still runs does not
        /// start a second check.
        /// </summary>
        private Thread _checkMSInstalledThread = null;
        /// <summary>
        /// Temp path of the downloaded MSI. StartDownloadMSPlatform sets it, and the
        /// download-completed handler installs from it.
        /// </summary>
        private string _msPlatformDestFileName;

        /// <summary>
        /// Every page switch sets skipApp to true, and Skip and the install methods set it to
        /// false. Once endDialog is true, FormClosing no longer asks for confirmation.
        /// </summary>
        protected bool skipApp = true;
        protected bool skipBase = false;
        protected bool endDialog = false;
        /// <summary>
        /// One WebClient is shared by all downloads, so the cancel button can stop the current
        /// download with CancelAsync.
        /// </summary>
        private WebClient _wc = new WebClient();
        /// <summary>
        /// Passed to DownloadFileAsync as user state, so the progress and completion handlers can
        /// tell which file an event belongs to.
        /// </summary>
        public enum DownloadFileType { MobileSmartsPlatform }

		public SampleWizard()
		{
            // The license RichTextBox is created here, so this call must run before LoadFile
            // below.
            InitializeComponent();

            // The license RTF is an embedded manifest resource. GetResourceFullName turns the
            // short file name into the full resource name that GetManifestResourceStream expects.
            ExtractResource MyResource = new ExtractResource();
			string fullName=MyResource.GetResourceFullName("EULA 1C Driver.rtf");
			textLicense.LoadFile(this.GetType().Assembly.GetManifestResourceStream(fullName),RichTextBoxStreamType.RichText);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on explicit disposal. The container owns the ImageList
			// created with it in InitializeComponent.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        
        /// <summary>
        /// Builds all pages and controls, and wires the wizard events plus the FormClosing and Load
        /// handlers that drive the logic below. It is virtual, so a derived wizard can supply its
        /// own layout.
        /// </summary>
        protected virtual void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SampleWizard));
            this.iconAppsList = new System.Windows.Forms.ImageList(this.components);
            this.wizardSample = new InstallWizard.Controls.Wizard();
            this.pageWelcome = new InstallWizard.Controls.WizardPage();
            this.pageFinish = new InstallWizard.Controls.WizardPage();
            this.pageMobileSmartsOnline = new InstallWizard.Controls.WizardPage();
            this.groupBoxMSOnline = new System.Windows.Forms.GroupBox();
            this.btnResetDownloadMobileSmarts = new System.Windows.Forms.Button();
            this.progressBarDownloadMS = new System.Windows.Forms.ProgressBar();
            this.lblMSSetupOnlineStatus = new System.Windows.Forms.Label();
            this.pageSelectInstallType = new InstallWizard.Controls.WizardPage();
            this.grpSelectPlatformInstallType = new System.Windows.Forms.GroupBox();
            this.radioInstallTypeServer = new System.Windows.Forms.RadioButton();
            this.radioInstallTypeClient = new System.Windows.Forms.RadioButton();
            this.radioInstallTypeFull = new System.Windows.Forms.RadioButton();
            this.pageSelectShopKonfa = new InstallWizard.Controls.WizardPage();
            this.grpSelectKonfa = new System.Windows.Forms.GroupBox();
            this.radioButtonProf = new System.Windows.Forms.RadioButton();
            this.radioShopStandard = new System.Windows.Forms.RadioButton();
            this.radioShopMini = new System.Windows.Forms.RadioButton();
            this.pageLicense = new InstallWizard.Controls.WizardPage();
            this.textLicense = new System.Windows.Forms.RichTextBox();
            this.checkIAgree = new System.Windows.Forms.CheckBox();
            this.radioInstallTypeBatch = new System.Windows.Forms.RadioButton();
            this.wizardSample.SuspendLayout();
            this.pageMobileSmartsOnline.SuspendLayout();
            this.groupBoxMSOnline.SuspendLayout();
            this.pageSelectInstallType.SuspendLayout();
            this.grpSelectPlatformInstallType.SuspendLayout();
            this.pageSelectShopKonfa.SuspendLayout();
            this.grpSelectKonfa.SuspendLayout();
            this.pageLicense.SuspendLayout();
            this.SuspendLayout();
            // 
            // iconAppsList
            // 
            this.iconAppsList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconAppsList.ImageStream")));
            this.iconAppsList.TransparentColor = System.Drawing.Color.Transparent;
            this.iconAppsList.Images.SetKeyName(0, "pract.gif");
            this.iconAppsList.Images.SetKeyName(1, "mobilesmarts.ico");
            this.iconAppsList.Images.SetKeyName(2, "wonderfid.ico");
            // 
            // wizardSample
            // 
            this.wizardSample.Controls.Add(this.pageSelectInstallType);
            this.wizardSample.Controls.Add(this.pageSelectShopKonfa);
            this.wizardSample.Controls.Add(this.pageLicense);
            this.wizardSample.Controls.Add(this.pageMobileSmartsOnline);
            this.wizardSample.Controls.Add(this.pageWelcome);
            this.wizardSample.Controls.Add(this.pageFinish);
            this.wizardSample.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.wizardSample.HelpVisible = true;
            this.wizardSample.Location = new System.Drawing.Point(0, 0);
            this.wizardSample.Name = "wizardSample";
            this.wizardSample.Pages.AddRange(new InstallWizard.Controls.WizardPage[] {
            this.pageWelcome,
            this.pageLicense,
            this.pageSelectShopKonfa,
            this.pageSelectInstallType,
            this.pageMobileSmartsOnline,
            this.pageFinish});
            this.wizardSample.Size = new System.Drawing.Size(466, 344);
            this.wizardSample.TabIndex = 0;
            this.wizardSample.WelcomeImage = ((System.Drawing.Image)(resources.GetObject("wizardSample.WelcomeImage")));
            this.wizardSample.BeforeSwitchPages += new InstallWizard.Controls.Wizard.BeforeSwitchPagesEventHandler(this.wizardSample_BeforeSwitchPages);
            this.wizardSample.AfterSwitchPages += new InstallWizard.Controls.Wizard.AfterSwitchPagesEventHandler(this.wizardSample_AfterSwitchPages);
            this.wizardSample.Cancel += new System.ComponentModel.CancelEventHandler(this.wizardSample_Cancel);
            this.wizardSample.Finish += new System.EventHandler(this.wizardSample_Finish);
            this.wizardSample.Help += new System.EventHandler(this.wizardSample_Help);
            // 
            // pageWelcome
            // 
            this.pageWelcome.Description = "Для продолжения установки нажмите кнопку \"Далее\"";
            this.pageWelcome.Location = new System.Drawing.Point(0, 0);
            this.pageWelcome.Name = "pageWelcome";
            this.pageWelcome.Size = new System.Drawing.Size(466, 296);
            this.pageWelcome.Style = InstallWizard.Controls.WizardPageStyle.Welcome;
            this.pageWelcome.TabIndex = 9;
            // 
            // pageFinish
            // 
            this.pageFinish.Description = "Нажмите OK для выхода";
            this.pageFinish.Location = new System.Drawing.Point(0, 0);
            this.pageFinish.Name = "pageFinish";
            this.pageFinish.Size = new System.Drawing.Size(466, 296);
            this.pageFinish.Style = InstallWizard.Controls.WizardPageStyle.Finish;
            this.pageFinish.TabIndex = 12;
            this.pageFinish.Title = "Установка завершена";
            // 
            // pageMobileSmartsOnline
            // 
            this.pageMobileSmartsOnline.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pageMobileSmartsOnline.Controls.Add(this.groupBoxMSOnline);
            this.pageMobileSmartsOnline.Description = "Выполняется установка платформы Mobile SMARTS для работы с терминалами сбора данны" +
    "х";
            this.pageMobileSmartsOnline.Location = new System.Drawing.Point(0, 0);
            this.pageMobileSmartsOnline.Name = "pageMobileSmartsOnline";
            this.pageMobileSmartsOnline.Size = new System.Drawing.Size(466, 296);
            this.pageMobileSmartsOnline.TabIndex = 18;
            this.pageMobileSmartsOnline.Title = "Установка платформы Mobile SMARTS";
            // 
            // groupBoxMSOnline
            // 
            this.groupBoxMSOnline.Controls.Add(this.btnResetDownloadMobileSmarts);
            this.groupBoxMSOnline.Controls.Add(this.progressBarDownloadMS);
            this.groupBoxMSOnline.Controls.Add(this.lblMSSetupOnlineStatus);
            this.groupBoxMSOnline.Location = new System.Drawing.Point(0, 65);
            this.groupBoxMSOnline.Name = "groupBoxMSOnline";
            this.groupBoxMSOnline.Size = new System.Drawing.Size(469, 228);
            this.groupBoxMSOnline.TabIndex = 0;
            this.groupBoxMSOnline.TabStop = false;
            // 
            // btnResetDownloadMobileSmarts
            // 
            this.btnResetDownloadMobileSmarts.Location = new System.Drawing.Point(324, 100);
            this.btnResetDownloadMobileSmarts.Name = "btnResetDownloadMobileSmarts";
            this.btnResetDownloadMobileSmarts.Size = new System.Drawing.Size(131, 23);
            this.btnResetDownloadMobileSmarts.TabIndex = 2;
            this.btnResetDownloadMobileSmarts.Text = "Прервать загрузку";
            this.btnResetDownloadMobileSmarts.UseVisualStyleBackColor = true;
            this.btnResetDownloadMobileSmarts.Visible = false;
            this.btnResetDownloadMobileSmarts.Click += new System.EventHandler(this.btnResetDownloadMobileSmarts_Click);
            // 
            // progressBarDownloadMS
            // 
            this.progressBarDownloadMS.Location = new System.Drawing.Point(12, 70);
            this.progressBarDownloadMS.Name = "progressBarDownloadMS";
            this.progressBarDownloadMS.Size = new System.Drawing.Size(442, 23);
            this.progressBarDownloadMS.TabIndex = 1;
            this.progressBarDownloadMS.Visible = false;
            // 
            // lblMSSetupOnlineStatus
            // 
            this.lblMSSetupOnlineStatus.Location = new System.Drawing.Point(12, 20);
            this.lblMSSetupOnlineStatus.Name = "lblMSSetupOnlineStatus";
            this.lblMSSetupOnlineStatus.Size = new System.Drawing.Size(443, 37);
            this.lblMSSetupOnlineStatus.TabIndex = 0;
            this.lblMSSetupOnlineStatus.Text = "Загрузка платформы с сайта...\r\n\r\n\r\n";
            // 
            // pageSelectInstallType
            // 
            this.pageSelectInstallType.Controls.Add(this.grpSelectPlatformInstallType);
            this.pageSelectInstallType.Description = "Выберите один из вариантов установки:";
            this.pageSelectInstallType.Location = new System.Drawing.Point(0, 0);
            this.pageSelectInstallType.Name = "pageSelectInstallType";
            this.pageSelectInstallType.Size = new System.Drawing.Size(466, 296);
            this.pageSelectInstallType.TabIndex = 20;
            this.pageSelectInstallType.Title = "Выбор варианта установки";
            // 
            // grpSelectPlatformInstallType
            // 
            this.grpSelectPlatformInstallType.Controls.Add(this.radioInstallTypeServer);
            this.grpSelectPlatformInstallType.Controls.Add(this.radioInstallTypeClient);
            this.grpSelectPlatformInstallType.Controls.Add(this.radioInstallTypeFull);
            this.grpSelectPlatformInstallType.Controls.Add(this.radioInstallTypeBatch);
            this.grpSelectPlatformInstallType.Location = new System.Drawing.Point(0, 65);
            this.grpSelectPlatformInstallType.Name = "grpSelectPlatformInstallType";
            this.grpSelectPlatformInstallType.Size = new System.Drawing.Size(469, 228);
            this.grpSelectPlatformInstallType.TabIndex = 1;
            this.grpSelectPlatformInstallType.TabStop = false;
            // 
            // radioInstallTypeServer
            // 
            this.radioInstallTypeServer.AutoSize = true;
            this.radioInstallTypeServer.Location = new System.Drawing.Point(12, 54);
            this.radioInstallTypeServer.Name = "radioInstallTypeServer";
            this.radioInstallTypeServer.Size = new System.Drawing.Size(140, 17);
            this.radioInstallTypeServer.TabIndex = 1;
            this.radioInstallTypeServer.TabStop = true;
            this.radioInstallTypeServer.Text = "Установка на сервере";
            this.radioInstallTypeServer.UseVisualStyleBackColor = true;
            // 
            // radioInstallTypeClient
            // 
            this.radioInstallTypeClient.AutoSize = true;
            this.radioInstallTypeClient.Location = new System.Drawing.Point(12, 89);
            this.radioInstallTypeClient.Name = "radioInstallTypeClient";
            this.radioInstallTypeClient.Size = new System.Drawing.Size(235, 17);
            this.radioInstallTypeClient.TabIndex = 2;
            this.radioInstallTypeClient.TabStop = true;
            this.radioInstallTypeClient.Text = "Установка на клиентское рабочее место";
            this.radioInstallTypeClient.UseVisualStyleBackColor = true;
            // 
            // radioInstallTypeFull
            // 
            this.radioInstallTypeFull.AutoSize = true;
            this.radioInstallTypeFull.Checked = true;
            this.radioInstallTypeFull.Location = new System.Drawing.Point(12, 19);
            this.radioInstallTypeFull.Name = "radioInstallTypeFull";
            this.radioInstallTypeFull.Size = new System.Drawing.Size(118, 17);
            this.radioInstallTypeFull.TabIndex = 0;
            this.radioInstallTypeFull.TabStop = true;
            this.radioInstallTypeFull.Text = "Полная установка";
            this.radioInstallTypeFull.UseVisualStyleBackColor = true;
            // 
            // pageSelectShopKonfa
            // 
            this.pageSelectShopKonfa.Controls.Add(this.grpSelectKonfa);
            this.pageSelectShopKonfa.Description = "Выберите один из вариантов поставки из списка ниже:";
            this.pageSelectShopKonfa.Location = new System.Drawing.Point(0, 0);
            this.pageSelectShopKonfa.Name = "pageSelectShopKonfa";
            this.pageSelectShopKonfa.Size = new System.Drawing.Size(466, 296);
            this.pageSelectShopKonfa.TabIndex = 19;
            this.pageSelectShopKonfa.Title = "Выбор варианта поставки";
            // 
            // grpSelectKonfa
            // 
            this.grpSelectKonfa.Controls.Add(this.radioButtonProf);
            this.grpSelectKonfa.Controls.Add(this.radioShopStandard);
            this.grpSelectKonfa.Controls.Add(this.radioShopMini);
            this.grpSelectKonfa.Location = new System.Drawing.Point(0, 68);
            this.grpSelectKonfa.Name = "grpSelectKonfa";
            this.grpSelectKonfa.Size = new System.Drawing.Size(469, 228);
            this.grpSelectKonfa.TabIndex = 1;
            this.grpSelectKonfa.TabStop = false;
            // 
            // radioButtonProf
            // 
            this.radioButtonProf.AutoSize = true;
            this.radioButtonProf.Location = new System.Drawing.Point(12, 106);
            this.radioButtonProf.Name = "radioButtonProf";
            this.radioButtonProf.Size = new System.Drawing.Size(131, 17);
            this.radioButtonProf.TabIndex = 2;
            this.radioButtonProf.Text = "Wi-Fi драйвер ПРОФ";
            this.radioButtonProf.UseVisualStyleBackColor = true;
            // 
            // radioShopStandard
            // 
            this.radioShopStandard.AutoSize = true;
            this.radioShopStandard.Location = new System.Drawing.Point(12, 68);
            this.radioShopStandard.Name = "radioShopStandard";
            this.radioShopStandard.Size = new System.Drawing.Size(94, 17);
            this.radioShopStandard.TabIndex = 1;
            this.radioShopStandard.Text = "Wi-Fi драйвер";
            this.radioShopStandard.UseVisualStyleBackColor = true;
            // 
            // radioShopMini
            // 
            this.radioShopMini.AutoSize = true;
            this.radioShopMini.Checked = true;
            this.radioShopMini.Location = new System.Drawing.Point(12, 28);
            this.radioShopMini.Name = "radioShopMini";
            this.radioShopMini.Size = new System.Drawing.Size(93, 17);
            this.radioShopMini.TabIndex = 0;
            this.radioShopMini.TabStop = true;
            this.radioShopMini.Text = "Батч драйвер";
            this.radioShopMini.UseVisualStyleBackColor = true;
            // 
            // pageLicense
            // 
            this.pageLicense.Controls.Add(this.textLicense);
            this.pageLicense.Controls.Add(this.checkIAgree);
            this.pageLicense.Description = "Внимательно прочитайте следующее лицензионное соглашение";
            this.pageLicense.Location = new System.Drawing.Point(0, 0);
            this.pageLicense.Name = "pageLicense";
            this.pageLicense.Size = new System.Drawing.Size(466, 296);
            this.pageLicense.TabIndex = 10;
            this.pageLicense.Title = "Лицензионное соглашение";
            // 
            // textLicense
            // 
            this.textLicense.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textLicense.Location = new System.Drawing.Point(0, 64);
            this.textLicense.Name = "textLicense";
            this.textLicense.ReadOnly = true;
            this.textLicense.Size = new System.Drawing.Size(466, 200);
            this.textLicense.TabIndex = 2;
            this.textLicense.Text = "";
            // 
            // checkIAgree
            // 
            this.checkIAgree.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkIAgree.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.checkIAgree.Location = new System.Drawing.Point(12, 269);
            this.checkIAgree.Name = "checkIAgree";
            this.checkIAgree.Size = new System.Drawing.Size(353, 24);
            this.checkIAgree.TabIndex = 0;
            this.checkIAgree.Text = "Я принимаю условия лицензионного соглашения";
            this.checkIAgree.CheckedChanged += new System.EventHandler(this.checkIAgree_CheckedChanged);
            // 
            // radioInstallTypeBatch
            // 
            this.radioInstallTypeBatch.AutoSize = true;
            this.radioInstallTypeBatch.Location = new System.Drawing.Point(12, 54);
            this.radioInstallTypeBatch.Name = "radioInstallTypeBatch";
            this.radioInstallTypeBatch.Size = new System.Drawing.Size(222, 17);
            this.radioInstallTypeBatch.TabIndex = 3;
            this.radioInstallTypeBatch.TabStop = true;
            this.radioInstallTypeBatch.Text = "Установка без сервера (только БАТЧ)";
            this.radioInstallTypeBatch.UseVisualStyleBackColor = true;
            this.radioInstallTypeBatch.Visible = false;
            // 
            // SampleWizard
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(466, 344);
            this.Controls.Add(this.wizardSample);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SampleWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SampleWizard_FormClosing);
            this.Load += new System.EventHandler(this.SampleWizard_Load);
            this.wizardSample.ResumeLayout(false);
            this.pageMobileSmartsOnline.ResumeLayout(false);
            this.groupBoxMSOnline.ResumeLayout(false);
            this.pageSelectInstallType.ResumeLayout(false);
            this.grpSelectPlatformInstallType.ResumeLayout(false);
            this.grpSelectPlatformInstallType.PerformLayout();
            this.pageSelectShopKonfa.ResumeLayout(false);
            this.grpSelectKonfa.ResumeLayout(false);
            this.grpSelectKonfa.PerformLayout();
            this.pageLicense.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Next is enabled only while the agreement box is ticked. _onAfterSwitchPages applies the
        /// same rule again whenever the license page is re-entered.
        /// </summary>
        private void checkIAgree_CheckedChanged(object sender, EventArgs e)
        {
            wizardSample.NextEnabled = this.checkIAgree.Checked;
        }
	
		/// <summary>
		/// Runs after the switch, so e.NewIndex is the page now shown. It resets skipApp, then sets
		/// the buttons for that page: the license page ties Next to the checkbox, the online page
		/// starts the platform check, Finish disables both navigation buttons, and the edition page
		/// disables Back.
		/// </summary>
		protected virtual void _onAfterSwitchPages(object sender, InstallWizard.Controls.Wizard.AfterSwitchPagesEventArgs e)
		{
		    skipApp = true;

		    WizardPage newPage = wizardSample.Pages[e.NewIndex];
		    if (newPage == pageLicense)
		    {
		        wizardSample.NextEnabled = this.checkIAgree.Checked;
		    }
		    else if (newPage == pageMobileSmartsOnline)
		    {
		        _onAfterSwitchPagesMSOnline(sender, e);
		    }
		    else if (newPage == pageFinish)
		    {
		        this.wizardSample.NextEnabled = false;
		        this.wizardSample.BackEnabled = false;
		    }
		    else if (newPage == pageSelectShopKonfa)
		    {
                this.wizardSample.BackEnabled = false;
            }
        }

        private string AppInstanseModeStr
        {
            get
            {
                if (radioInstallTypeClient.Checked)
                    return "";
                else
                    return "";
            }
        }

        /// <summary>
        /// Called from the Finish event; runs the template installer that matches the checked
        /// edition radio button. A false result from _installMSKonfa is thrown and caught below, so
        /// every failure ends with the same error message and the form closing.
        /// </summary>
        private void _installSelectedKonf()
        {
            try
            {
                bool installed = true;
                if (radioShopMini.Checked)
                {
                    installed = _installMSKonfa(Common.Driver1C);
                }
                else if (radioShopStandard.Checked)
                {
                    installed = _installMSKonfa(Common.Driver1CWiFi);
                }
                else if (radioButtonProf.Checked)
                {
                    installed = _installMSKonfa(Common.Driver1CWiFiProf);
                }
                else
                {
                    // Reached only when none of the three edition radios is checked. radioShopMini
                    // starts checked in InitializeComponent.
                    MessageBox.Show("Не выбран вариант поставки для установки.", "Ошибка",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.Close();
                }
                if (!installed)
                    throw new Exception("Шаблон базы данных Mobile SMARTS не установлен.");
                
            }
            catch (Exception)
            {
                MessageBox.Show("Ошибка установки базы данных Mobile SMARTS.", "Ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        /// <summary>
        /// Returns the caption of the checked edition radio for use in the finish text, or an empty
        /// string when none is checked.
        /// </summary>
        private string SelectedMSDatabase
        {
            get
            {
                if (radioShopMini.Checked)
                    return radioShopMini.Text;
                else if (radioShopStandard.Checked)
                    return radioShopStandard.Text;
                else if (radioButtonProf.Checked)
                    return radioButtonProf.Text;
                else
                    return "";
            }
        }

        /// <summary>
        /// Sets endDialog so that later closing skips the confirmation prompt. It then builds the
        /// finish description: a client install says a connection to the chosen base will be made,
        /// and any other type says the base will be created.
        /// </summary>
        private void _setFinishParameters()
        {
            endDialog = true;

            string descr = "";
            if (radioInstallTypeClient.Checked)
                descr = "Далее будет создано подключение к базе " + SelectedMSDatabase;
            else
                descr = "Далее будет создана база " + SelectedMSDatabase;
            descr += ".\r\n\r\nДля продолжения нажмите кнопку ОК.";

            pageFinish.Description = descr;
        }

	    /// <summary>
	    /// Runs when leaving the install-type page. Moving back to the edition page (index 2)
	    /// returns at once. Moving forward redirects straight to Finish when the platform is
	    /// already installed, which skips the online install page.
	    /// </summary>
	    private void _beforeSwitchSelectInstallType(Wizard.BeforeSwitchPagesEventArgs e, ref WizardPage newPage)
	    {
            if (e.NewIndex == (int) pages.SelectProductType)
                return;

            if (IsMSPlatformInstalled())
            {
                e.NewIndex = (int)pages.Finish;
            }
	    }

	    /// <summary>
	    /// Runs when leaving the edition page. The batch edition shows only the batch install
	    /// option and checks it; the other editions show the server and client options and check
	    /// full install. The batch and server radios share the same position, so only one of them
	    /// is visible at a time.
	    /// </summary>
	    private void _beforeSwitchSelectProductType(Wizard.BeforeSwitchPagesEventArgs e, ref WizardPage newPage)
	    {
            if (radioShopMini.Checked)
	        {
	            this.radioInstallTypeServer.Visible = false;
	            this.radioInstallTypeClient.Visible = false;
	            this.radioInstallTypeBatch.Visible = true;
	            this.radioInstallTypeBatch.Checked = true;
	        }
	        else
	        {
	            this.radioInstallTypeServer.Visible = true;
	            this.radioInstallTypeClient.Visible = true;
	            this.radioInstallTypeBatch.Visible = false;
	            this.radioInstallTypeFull.Checked = true;
	        }
	    }

	    /// <summary>
	    /// Runs when leaving the online install page. If the platform is still missing, the switch
	    /// is cancelled at once and re-allowed only after the user picks a local MSI, it is
	    /// installed, and a new check finds the platform. A cancelled dialog, a failed install or
	    /// an exception all leave Cancel true, so the user stays on the page.
	    /// </summary>
	    private void _beforeSwitchMobileSmarts(Wizard.BeforeSwitchPagesEventArgs e, ref WizardPage newPage)
	    {
            if (!IsMSPlatformInstalled())
            {
                e.Cancel = true;

                string msPlatformMsiPath = "";
                try
                {
                    if (!_selectLocalMSPlatformInstaller(ref msPlatformMsiPath))
                        return;

                    _installMSPlatformFromLocalPath(msPlatformMsiPath);

                    if (!IsMSPlatformInstalled())
                        return;

                    e.Cancel = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка установки платформы. " + ex.Message,
                        "Ошибка установки платформы",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
	    }

	    /// <summary>
	    /// Starts the platform check when the online page is shown. It does nothing if the wizard
	    /// reports backfeed, or if an earlier check thread is still alive (Join(0) returns false).
	    /// Navigation is disabled during the check. The worker treats any exception as not
	    /// installed and posts the result to _onEndCheckingMSInstalled through Invoke, which runs
	    /// it on the UI thread.
	    /// </summary>
	    protected virtual void _onAfterSwitchPagesMSOnline(object sender, InstallWizard.Controls.Wizard.AfterSwitchPagesEventArgs e)
		{
            if (wizardSample.backfeed)
                return;

            if (_checkMSInstalledThread != null)
            {
                if (!_checkMSInstalledThread.Join(0))
                    return;
            }

            wizardSample.NextEnabled = false;
			wizardSample.BackEnabled = false;
            lblMSSetupOnlineStatus.Text = "Поиск установленной платформы Mobile SMARTS...";

            _checkMSInstalledThread = new Thread(() =>
            {
                bool installed = false;
                try
                {
                    installed = IsMSPlatformInstalled();
                }
                catch (Exception)
                { }

                this.Invoke(new OnCheckInstalledEndEventHandler(_onEndCheckingMSInstalled), 
                    new object[] { installed });
            });
            _checkMSInstalledThread.IsBackground = true;
            _checkMSInstalledThread.Start();
        }

	    /// <summary>
	    /// Delegate used to pass the check result from the worker thread to the UI thread.
	    /// </summary>
	    private delegate void OnCheckInstalledEndEventHandler(bool isInstalled);
	    /// <summary>
	    /// If the platform is installed, the wizard moves on, which runs _beforeSwitchMobileSmarts
	    /// with the cached result. Otherwise the download starts.
	    /// </summary>
	    private void _onEndCheckingMSInstalled(bool isInstalled)
	    {
            if (isInstalled)
            {
                wizardSample.Next();
            }
            else
            {
                _startDownloadingPlatform();
            }
        }

	    /// <summary>
	    /// Virtual hook for how the platform is obtained; this base version downloads it.
	    /// </summary>
	    protected virtual void _startDownloadingPlatform()
	    {
	        StartDownloadMSPlatform();
	    }

	    /// <summary>
	    /// Forwards to the virtual _onAfterSwitchPages so a derived wizard can override page
	    /// handling.
	    /// </summary>
	    private void wizardSample_AfterSwitchPages(object sender, InstallWizard.Controls.Wizard.AfterSwitchPagesEventArgs e)
	    {
		    _onAfterSwitchPages(sender,e);
	    }

	    /// <summary>
	    /// Runs before the switch and dispatches on the page being left. The helpers may cancel the
	    /// switch or redirect it by changing e.NewIndex. newPage holds the page at the original
	    /// target index.
	    /// </summary>
	    protected virtual void _onBeforeSwitchPages(object sender,  Wizard.BeforeSwitchPagesEventArgs e)
	    {
	        WizardPage newPage = wizardSample.Pages[e.NewIndex];

            switch (((pages)e.OldIndex))
	        {
	            case pages.MobileSMARTS:
	                _beforeSwitchMobileSmarts(e, ref newPage);
	                break;
	            case pages.SelectInstallType:
	                _beforeSwitchSelectInstallType(e, ref newPage);
                    break;
	            case pages.SelectProductType:
	                _beforeSwitchSelectProductType(e, ref newPage);
                    break;
	        }

            // Checked after the dispatch, so a redirect to Finish made by
            // _beforeSwitchSelectInstallType still gets the finish text and Back disabled.
            if (e.NewIndex == (int) pages.Finish)
	        {
	            _setFinishParameters();
	            wizardSample.BackEnabled = false;
	        }
	    }

	    /// <summary>
	    /// Forwards to the virtual _onBeforeSwitchPages.
	    /// </summary>
	    private void wizardSample_BeforeSwitchPages(object sender, Wizard.BeforeSwitchPagesEventArgs e)
	    {
	        _onBeforeSwitchPages(sender, e);
	    }

		/// <summary>
		/// Left empty; the exit confirmation is handled in SampleWizard_FormClosing.
		/// </summary>
		private void wizardSample_Cancel(object sender, CancelEventArgs e)
		{
		}

		/// <summary>
		/// Finish installs the selected database template. On error, _installSelectedKonf closes
		/// the form itself.
		/// </summary>
		private void wizardSample_Finish(object sender, EventArgs e)
		{
		    _installSelectedKonf();
        }

		/// <summary>
		/// Any exception from opening the support page is swallowed, so the Help event never
		/// throws.
		/// </summary>
		private void wizardSample_Help(object sender, EventArgs e)
		{
			try
			{
                RunProcess.OpenPage("http://support.vendor.example/", "");
            }
			catch
			{}
		}

		/// <summary>
		/// Clears skipApp and moves forward one page. _onAfterSwitchPages sets skipApp back to true
		/// once the new page is shown.
		/// </summary>
		protected void Skip()
		{
			skipApp=false;
			wizardSample.Next();
		}

	    /// <summary>
	    /// Empty hook. It is called with true after an external installer starts and with false
	    /// when one ends or fails, so a derived wizard can lock its controls here.
	    /// </summary>
	    protected virtual void lockControls(bool flag)
	    {}

		/// <summary>
		/// The window caption and welcome title are set at load time rather than in
		/// InitializeComponent.
		/// </summary>
		private void SampleWizard_Load(object sender, EventArgs e)
		{
            this.Text = "Установка \"Mobile SMARTS: товарные драйвера\"";
            pageWelcome.Title = "Mobile SMARTS: товарные драйвера";
		}

		/// <summary>
		/// Extracts each file in Common.commonDll into a Connectivity folder under Program Files,
		/// then registers the files flagged _register. It returns false early when the vendor
		/// registry key exists but the product subkey does not; if the vendor key is missing, it
		/// carries on. The registration processes are started but never awaited, so true means
		/// extraction finished and the launches were attempted.
		/// </summary>
		protected bool RegComDlls()
		{
            RegistryKey regAlnotorSoft = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software")
                                                        .OpenSubKey("Alnotor Soft");
			if (regAlnotorSoft != null)
			{
                RegistryKey regMsMobileSmarts = regAlnotorSoft.OpenSubKey("Mobile SMARTS");
                if (regMsMobileSmarts == null) return false;
			}
            
			Process proc=new Process();
			ProcessStartInfo startInfo=new ProcessStartInfo();
            
            string connectivityPath = null;
            string regasm = null;
            string reg = null;

			try
			{
                // Treats the machine as 64-bit if the process is 64-bit, or if a 32-bit process
                // sees PROCESSOR_ARCHITEW6432. Files then go under ProgramFiles(x86), and regasm
                // comes from the 32-bit runtime folder: a path like
                // ...\Framework64\<ver>\regasm.exe becomes ...\Framework\<ver>\regasm.exe.
                if (IntPtr.Size == 8 || !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    connectivityPath = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"),
                        "Alnotor Soft\\Mobile SMARTS\\Connectivity\\");
                    reg = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"),
                        "Alnotor Soft\\Mobile SMARTS\\Connectivity\\reg.x64.exe");
                    regasm = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(),
                        "regasm.exe").Replace("Framework64", "Framework");
                }
                else
                {
                    connectivityPath = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"),
                        "Alnotor Soft\\Mobile SMARTS\\Connectivity\\");
                    regasm = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(),
                        "regasm.exe");
                }

                // All files are extracted in this first loop, so every file is on disk before the
                // second loop starts any registration.
                ExtractResource zip=new ExtractResource();
                Directory.CreateDirectory(connectivityPath);

                foreach (Common.LicenseFile file in Common.commonDll)
				{
					string outPath=Path.Combine(connectivityPath,file._name);
					zip.ExtractAndSaveToFile(file._name,outPath);
				}
                
				foreach (Common.LicenseFile file in Common.commonDll)
				{
					if (!file._register) continue;
					try
					{
						string filePath = Path.Combine(connectivityPath, file._name);
                        // Only a 64-bit process uses reg.x64.exe with -install, hidden and with
                        // its output redirected. A 32-bit process, even on 64-bit Windows, runs
                        // regasm /codebase. The same Process and ProcessStartInfo objects are
                        // reused for every file.
                        if (8 == IntPtr.Size)
						{
                            startInfo.FileName = reg;
                            startInfo.Arguments = " -install \"" + filePath + "\"";
                            startInfo.RedirectStandardOutput = true;
                            startInfo.RedirectStandardError = true;
						    startInfo.UseShellExecute = false;
						    startInfo.CreateNoWindow = true;
						    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
						    proc.StartInfo = startInfo;

                            try
                            {
                                proc.Start();                                
                            }
                            catch (Exception ex1)
                            {
                                MessageBox.Show("Не удалось установить компоненты лицензирования!", ex1.Message,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
						}
						else
						{                            
                            startInfo.FileName = regasm;
                            startInfo.Arguments = " /codebase \"" + filePath + "\"";
                            proc.StartInfo = startInfo;
                            
                            try
                            {
                                proc.Start();
                            }
                            catch (Exception ex1)
                            {
                                MessageBox.Show("Не удалось установить компоненты лицензирования!", ex1.Message,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
						}
					}
                    catch (Exception ex2)
                    {
                        MessageBox.Show("Не удалось установить компоненты лицензирования!", ex2.Message,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
				}				
			}
			catch (Exception)
			{
			    // A failure while building paths or extracting files unlocks the controls and
			    // returns false. Errors for single files are shown to the user but do not change
			    // the result.
			    lockControls(false);
			    MessageBox.Show("Не удалось установить компоненты лицензирования!", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
            }

			return true;
		}

		/// <summary>
		/// Copies the embedded installer to the temp folder, launches it through RunProcess, then
		/// locks the controls. True means extraction and StartProc returned without throwing.
		/// </summary>
		private bool installMobileSMARTS()
		{
			skipApp = false;
			try
			{
				//скопируем установщик в temp
				string destFile = Path.GetTempPath() + Common.appMobileSmartsFile;
				ExtractResource rs = new ExtractResource();
				rs.ExtractAndSaveToFile(Common.appMobileSmartsFile, destFile);
					
				RunProcess exe = new RunProcess(this);
				exe.StartProc(destFile, "");
				lockControls(true);
			}
			catch (Exception)
			{
				lockControls(false);
				return false;
			}
			return true;
		}

	    /// <summary>
	    /// Scans all installed Windows services for an exact, case-sensitive match with
	    /// DEFAULT_WIN_SERVICE_NAME.
	    /// </summary>
	    private bool IsLocalMSServerInstalled()
	    {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (service.ServiceName == DEFAULT_WIN_SERVICE_NAME)
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Copies the named template package to the temp folder and runs it through RunProcess with
        /// the SilentInstallTemplate argument. A client install adds newappmode=RemoteServer. Any
        /// other type adds newappmode=Device only when no local server service exists, so with a
        /// local server the mode argument is left out. On failure, the controls are unlocked and
        /// false is returned.
        /// </summary>
        protected virtual bool _installMSKonfa(string msDBTemplateName)
		{
			skipApp = false;
			try
			{
				//скопируем установщик в temp
				string destFile = Path.GetTempPath() + msDBTemplateName;
				ExtractResource rs = new ExtractResource();
				rs.ExtractAndSaveToFile(msDBTemplateName, destFile);
					
                RunProcess exe = new RunProcess(this);
                List<KeyValuePair<string, string>> runParams = new List<KeyValuePair<string, string>>();
                runParams.Add(new KeyValuePair<string, string>(@"", "SilentInstallTemplate"));

                if (radioInstallTypeClient.Checked)
                {
                    runParams.Add(new KeyValuePair<string, string>("newappmode", "RemoteServer"));
                }
                else
                {
                    if (!IsLocalMSServerInstalled())
                        runParams.Add(new KeyValuePair<string, string>("newappmode", "Device"));                    
                }

                exe.StartProc(destFile, runParams, false);
			}
			catch
			{
			    lockControls(false);
			    return false;
            }
			return true;
		}

		private void deleteTempFiles()
		{
			DirectoryInfo MyDirectory = new DirectoryInfo(Path.GetTempPath());
			foreach (FileInfo fileDel in MyDirectory.GetFiles())
			{
				try
				{
					fileDel.Delete();
				}
				catch
				{} // удаляем файлики сколько можем               
			}
			
			foreach (DirectoryInfo dir in MyDirectory.GetDirectories())
			{
				try
				{
					dir.Delete(true);
				}
				catch
				{}// удаляем каталоги сколько можем               
			}
		}

		/// <summary>
		/// Called when an external installer ends. The controls are unlocked on the calling thread,
		/// and the rest runs on the UI thread through Invoke. Only while the online page is shown
		/// does it run an availability-only check, which also clears the cache, and move on once
		/// the platform is found.
		/// </summary>
		public virtual void ProcessEnd(object Sender, EventArgs e)
		{
		    lockControls(false);
            this.Invoke(new ThreadStart(() =>
            {
                if (wizardSample.SelectedPage == pageMobileSmartsOnline)
                {
                    bool installed = false;
                    try
                    {
                        installed = IsMSPlatformInstalled(true);
                    }
                    catch (Exception)
                    { }

                    if (!installed)
                        return;

                    wizardSample.Next();
                }
            }));
		}

		/// <summary>
		/// Unless endDialog has been set by the finish or error paths, closing asks for
		/// confirmation, and any answer but Yes cancels the close.
		/// </summary>
		private void SampleWizard_FormClosing(object sender, FormClosingEventArgs e)
		{
		    if (!endDialog)
		    {
                if (MessageBox.Show("Вы действительно хотите выйти из установки?",
                    this.Text,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
		        {
		            e.Cancel = true;
		        }
		    }
        }

        /// <summary>
        /// With checkOnlyAvaibility set, clears the cache and reports only whether the MSI product
        /// is registered. Otherwise returns the cached answer if there is one. If not, the product
        /// entry and a readable, non-zero version are required, and then the update service is
        /// asked on a worker thread for up to 20 s. No newer version, or a timeout that leaves
        /// newVer null, caches true. If a newer one exists, the user is asked, and Yes caches false
        /// so that callers go on to install it.
        /// </summary>
        protected bool IsMSPlatformInstalled(bool checkOnlyAvaibility = false)
        {
            if (checkOnlyAvaibility)
            {
                checkMSIPlatformAndVersion = null;
                return new FindInstallApps().FindApp(Common.MOBILE_SMARTS_MSI_PRODUCT_ID) != null;
            }

            if (checkMSIPlatformAndVersion.HasValue)
                return checkMSIPlatformAndVersion.Value;

            FindInstallApps.InstalledAppInfo appInfo = new FindInstallApps().FindApp(Common.MOBILE_SMARTS_MSI_PRODUCT_ID);
            if (appInfo == null)
            {
                checkMSIPlatformAndVersion = false;
                return false;
            }

            Version currentVersion;
            try
            {
                currentVersion = Common.GetMsiPlatformVersion();
            }
            catch
            {
                checkMSIPlatformAndVersion = false;
                return false;
            }

            if (currentVersion == null || currentVersion == new Version(0, 0, 0, 0))
            {
                checkMSIPlatformAndVersion = false;
                return false;
            }

            string newVer = null;
            Cursor.Current = Cursors.WaitCursor;
            Thread th = new Thread(() =>
            {
                newVer = CheckUpdate.IsUpdateAvailable("Platform", currentVersion);
            });

            th.IsBackground = true;
            th.Start();
            // If the thread is still running after 20000 ms, it keeps going in the background.
            // newVer is read straight after, so a late answer is ignored.
            th.Join(20000); // ждем 20 секунд как max
            Cursor.Current = Cursors.Arrow;

            if (newVer == null)
            {
                checkMSIPlatformAndVersion = true;
                return true;
            }

            DialogResult result = MessageBox.Show(String.Format(
                "Доступна более свежая версия платформы Mobile SMARTS!\r\nНовая версия: {0}\r\nТекущая версия: {1}\r\nСкачать и установить новую версию?", 
                newVer, currentVersion),
                "Обновление Mobile SMARTS", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (result == DialogResult.Yes)
            {
                checkMSIPlatformAndVersion = false;
                return false;
            }

            checkMSIPlatformAndVersion = true;
            return true;
        }

	    /// <summary>
	    /// Sets the temp path for the download and chooses the status text. If a local installer
	    /// exists at Common.appMobileSmartsFile (resolved against the current directory), the text
	    /// tells the user they can cancel to use it. Then it starts the asynchronous download and
	    /// returns the target path before the download has finished.
	    /// </summary>
	    protected virtual string StartDownloadMSPlatform()
	    {
	        _msPlatformDestFileName = Path.Combine(Path.GetTempPath(), "MobileSMARTS.msi");
            if (File.Exists(Common.appMobileSmartsFile))
	            lblMSSetupOnlineStatus.Text = String.Format(
	                "Загрузка платформы с сайта... Если хотите использовать локальную копию дистрибутива платформы, прервите процесс, нажав на кнопку \"{0}\".",
	                btnResetDownloadMobileSmarts.Text);
	        else
	            lblMSSetupOnlineStatus.Text = "Загрузка платформы с сайта...";
            // The SiteUrl app setting is joined to the relative path with no separator, so it must
            // end with a slash.
            _downloadFile(System.Configuration.ConfigurationManager.AppSettings["SiteUrl"] + "downloads/MobileSMARTS.msi", _msPlatformDestFileName, DownloadFileType.MobileSmartsPlatform);
	        return _msPlatformDestFileName;
	    }

	    /// <summary>
	    /// Shows the progress bar and the cancel button, attaches the progress and completion
	    /// handlers, and starts the download. fileType travels as user state to those handlers.
	    /// </summary>
	    protected virtual void _downloadFile(string url, string destFile, DownloadFileType fileType)
	    {
            progressBarDownloadMS.Minimum = 0;
            progressBarDownloadMS.Maximum = 100;
            progressBarDownloadMS.Visible = true;
            btnResetDownloadMobileSmarts.Visible = true;

            _wc.DownloadFileCompleted += wc_DownloadFileCompleted;
            _wc.DownloadProgressChanged += wc_DownloadProgressChanged;
            _wc.DownloadFileAsync(new Uri(url), destFile, fileType);
	    }

        /// <summary>
        /// Progress events are moved to the UI thread before the bar is updated. ProgressPercentage
        /// fits the 0 to 100 range set in _downloadFile.
        /// </summary>
        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var fileType = (DownloadFileType) e.UserState;
            switch (fileType)
            {
                case DownloadFileType.MobileSmartsPlatform:
                    this.Invoke(new ThreadStart(() =>
                    {
                        progressBarDownloadMS.Value = e.ProgressPercentage;
                    }));
                    break;
            }
        }

        /// <summary>
        /// A missing file is fatal: the user sees a message, endDialog is set, and the form closes.
        /// Otherwise SKIPINSTALLTYPE=true is passed, and MYINSTALLTYPE is mapped from the install
        /// type: client or batch gives InstallTypeClient, server gives InstallTypeCustom, and full
        /// gives InstallTypeComplete. A failure to launch the installer also closes the form.
        /// </summary>
        protected virtual void _installMSPlatformFromLocalPath(string platformMsiPath)
        {
            if (!File.Exists(platformMsiPath))
            {
                MessageBox.Show("Платформа MobileSMARTS не обнаружена.", "Ошибка", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                endDialog = true;
                this.Close();
                return;
            }

            try
            {
                lblMSSetupOnlineStatus.Text = "Установка дистрибутива платформы MobileSMARTS...";
                var exe = new RunProcess(this);
                List<KeyValuePair<string, string>> runParams = new List<KeyValuePair<string, string>>();
                runParams.Add(new KeyValuePair<string, string>("SKIPINSTALLTYPE", "true"));
                if (radioInstallTypeClient.Checked || radioInstallTypeBatch.Checked)
                    runParams.Add(new KeyValuePair<string, string>("MYINSTALLTYPE", "InstallTypeClient"));
                else if (radioInstallTypeServer.Checked)
                    runParams.Add(new KeyValuePair<string, string>("MYINSTALLTYPE", "InstallTypeCustom"));
                else if (radioInstallTypeFull.Checked)
                    runParams.Add(new KeyValuePair<string, string>("MYINSTALLTYPE", "InstallTypeComplete"));

                exe.StartProc(platformMsiPath, runParams, true);
            }
            catch (Exception)
            {
                MessageBox.Show("Ошибка при запуске установщика платформы MobileSMARTS", "Ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                endDialog = true;
                this.Close();
            }
        }

	    /// <summary>
	    /// Opens a file dialog in the executable's folder, filtered to the platform MSI file name.
	    /// Cancel returns false and leaves the ref argument unchanged. OK stores the chosen path
	    /// and returns whether the file exists.
	    /// </summary>
	    private bool _selectLocalMSPlatformInstaller(ref string msPlatformMsiPath)
	    {
            OpenFileDialog dialog = new OpenFileDialog();
	        dialog.CheckFileExists = true;
	        dialog.CheckPathExists = true;
	        dialog.AddExtension = true;
	        dialog.DefaultExt = ".msi";
	        dialog.Filter = "Mobile SMARTS (MobileSMARTS.msi)|MobileSMARTS.msi";
            dialog.Title = "Выбор установочного файла платформы Mobile SMARTS";
	        dialog.InitialDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            dialog.Multiselect = false;
	        if (dialog.ShowDialog() != DialogResult.OK)
	            return false;

	        msPlatformMsiPath = dialog.FileName;
            return File.Exists(msPlatformMsiPath);
	    }

	    /// <summary>
	    /// Handles the end of the download on the UI thread. On cancel or error, it installs from a
	    /// local installer next to the app if there is one; otherwise it enables Next and asks the
	    /// user to pick an MSI. A successful download installs the temp file. Any exception ends
	    /// the wizard.
	    /// </summary>
	    protected virtual void _onDownloadMSPlatformCompleted(object sender, AsyncCompletedEventArgs e)
		{
            this.Invoke(new ThreadStart(() =>
            {
                try
                {
                    progressBarDownloadMS.Visible = false;
                    btnResetDownloadMobileSmarts.Visible = false;

                    if (e.Cancelled || e.Error != null)
                    {
                        lblMSSetupOnlineStatus.Text = "Поиск локального дистрибутива платформы...";
                        if (File.Exists(Common.appMobileSmartsFile))
                        {
                            _installMSPlatformFromLocalPath(Common.appMobileSmartsFile);
                        }
                        else
                        {
                            lblMSSetupOnlineStatus.Text = "Установите дистрибутив платформы, а затем нажмите кнопку \"Далее\"";
                            wizardSample.NextEnabled = true;
                            string msPlatformMsiPath = "";
                            if (!_selectLocalMSPlatformInstaller(ref msPlatformMsiPath))
                                return;
                            _installMSPlatformFromLocalPath(msPlatformMsiPath);
                        }
                    }
                    else
                    {
                        _installMSPlatformFromLocalPath(_msPlatformDestFileName);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка при установке платформы: " + ex.Message + "\r\nУстановка будет завершена.", "Ошибка",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    endDialog = true;
                    this.Close();
                }
            }));
		}
        /// <summary>
        /// Routes completion events by the user state set in _downloadFile.
        /// </summary>
        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var fileType = (DownloadFileType) e.UserState;
            switch (fileType)
            {
                case DownloadFileType.MobileSmartsPlatform:
                    _onDownloadMSPlatformCompleted(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Cancelling completes the download with Cancelled set, which leads
        /// _onDownloadMSPlatformCompleted to the local-installer path.
        /// </summary>
        private void btnResetDownloadMobileSmarts_Click(object sender, EventArgs e)
        {
            _wc.CancelAsync();
        }
	}
}
