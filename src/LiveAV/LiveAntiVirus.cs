/*
 * Main window that shows the licence state, accepts a registration code, opens scanner windows and
 * edits the settings held by SettingsManager. Load first reads each saved setting into its control
 * and only then attaches the change handlers; after that, every user change is written straight
 * back and the next-scan label is refreshed. When the scheduled task starts the program with
 * AUTORUN=1, Shown opens a LAVScanner and scans at once. With minimize on exit set, closing the
 * window hides it to the tray instead. The exiting flag, set by the tray menu's Exit, lets that
 * one close through.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Util;

namespace LiveAV
{
    /// <summary>
    /// Main window: licence state and registration, the scan, and the user settings (minimize to
    /// tray on exit, run at startup, scheduled scan). Started with AUTORUN=1, it scans at once.
    /// </summary>
    public class LiveAntiVirus : Form
    {
        private IContainer components;
        private Label lblStatus;
        private TextBox txtRegistrationCode;
        private Button btnRegister;
        private Button btnScan;
        private CheckBox chkMinimizeOnExit;
        private CheckBox chkRunAtStartup;
        private Label lblSchedule;
        private ComboBox cmbSchedule;
        private Label lblNextScan;
        private NotifyIcon trayIcon;
        private ContextMenuStrip trayMenu;
        /// <summary>
        /// Set only by the tray Exit item, so FormClosing lets the close go ahead even when
        /// minimize on exit is set.
        /// </summary>
        private bool exiting;

        protected override void Dispose(bool disposing)
        {
            // components owns the tray icon and its menu, so disposing it also removes the icon.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblStatus = new System.Windows.Forms.Label();
            this.txtRegistrationCode = new System.Windows.Forms.TextBox();
            this.btnRegister = new System.Windows.Forms.Button();
            this.btnScan = new System.Windows.Forms.Button();
            this.chkMinimizeOnExit = new System.Windows.Forms.CheckBox();
            this.chkRunAtStartup = new System.Windows.Forms.CheckBox();
            this.lblSchedule = new System.Windows.Forms.Label();
            this.cmbSchedule = new System.Windows.Forms.ComboBox();
            this.lblNextScan = new System.Windows.Forms.Label();
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(20, 20);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(460, 40);
            // 
            // txtRegistrationCode
            // 
            this.txtRegistrationCode.Location = new System.Drawing.Point(20, 70);
            this.txtRegistrationCode.Name = "txtRegistrationCode";
            this.txtRegistrationCode.Size = new System.Drawing.Size(340, 23);
            this.txtRegistrationCode.TabIndex = 0;
            // 
            // btnRegister
            // 
            this.btnRegister.Location = new System.Drawing.Point(370, 68);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(110, 28);
            this.btnRegister.TabIndex = 1;
            this.btnRegister.Text = "Register";
            this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            // 
            // btnScan
            // 
            this.btnScan.Location = new System.Drawing.Point(20, 110);
            this.btnScan.Name = "btnScan";
            this.btnScan.Size = new System.Drawing.Size(460, 40);
            this.btnScan.TabIndex = 2;
            this.btnScan.Text = "Scan";
            this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
            // 
            // chkMinimizeOnExit
            // 
            this.chkMinimizeOnExit.Location = new System.Drawing.Point(20, 165);
            this.chkMinimizeOnExit.Name = "chkMinimizeOnExit";
            this.chkMinimizeOnExit.Size = new System.Drawing.Size(460, 24);
            this.chkMinimizeOnExit.TabIndex = 3;
            this.chkMinimizeOnExit.Text = "Minimize to the tray on exit";
            // 
            // chkRunAtStartup
            // 
            this.chkRunAtStartup.Location = new System.Drawing.Point(20, 195);
            this.chkRunAtStartup.Name = "chkRunAtStartup";
            this.chkRunAtStartup.Size = new System.Drawing.Size(460, 24);
            this.chkRunAtStartup.TabIndex = 4;
            this.chkRunAtStartup.Text = "Run at startup";
            // 
            // lblSchedule
            // 
            this.lblSchedule.Location = new System.Drawing.Point(20, 233);
            this.lblSchedule.Name = "lblSchedule";
            this.lblSchedule.Size = new System.Drawing.Size(110, 23);
            this.lblSchedule.Text = "Scheduled scan:";
            // 
            // cmbSchedule
            // 
            this.cmbSchedule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSchedule.Location = new System.Drawing.Point(140, 230);
            this.cmbSchedule.Name = "cmbSchedule";
            this.cmbSchedule.Size = new System.Drawing.Size(160, 23);
            this.cmbSchedule.TabIndex = 5;
            // 
            // lblNextScan
            // 
            this.lblNextScan.Location = new System.Drawing.Point(20, 265);
            this.lblNextScan.Name = "lblNextScan";
            this.lblNextScan.Size = new System.Drawing.Size(460, 23);
            // 
            // trayMenu
            // 
            this.trayMenu.Items.Add("Exit", null, new System.EventHandler(this.trayExit_Click));
            // 
            // trayIcon
            // 
            this.trayIcon.ContextMenuStrip = this.trayMenu;
            this.trayIcon.Text = "LiveAV";
            this.trayIcon.DoubleClick += new System.EventHandler(this.trayIcon_DoubleClick);
            // 
            // LiveAntiVirus
            // 
            this.ClientSize = new System.Drawing.Size(500, 305);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.txtRegistrationCode);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.btnScan);
            this.Controls.Add(this.chkMinimizeOnExit);
            this.Controls.Add(this.chkRunAtStartup);
            this.Controls.Add(this.lblSchedule);
            this.Controls.Add(this.cmbSchedule);
            this.Controls.Add(this.lblNextScan);
            this.Name = "LiveAntiVirus";
            this.Text = "LiveAV";
            this.Load += new System.EventHandler(this.LiveAntiVirus_Load);
            this.Shown += new System.EventHandler(this.LiveAntiVirus_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LiveAntiVirus_FormClosing);
            this.ResumeLayout(false);
        }

        public LiveAntiVirus()
        {
            InitializeComponent();
        }

        private void LiveAntiVirus_Load(object sender, EventArgs e)
        {
            ShowRegistrationStatus();

            // The saved settings are shown before the handlers that save them are attached.
            chkMinimizeOnExit.Checked = SettingsManager.IsMinimizeOnExit();
            chkRunAtStartup.Checked = SettingsManager.GetAutoLoadSetting();
            // Setting DataSource selects the first enum value and raises SelectedIndexChanged.
            // Because the handler isn't attached yet, this doesn't overwrite the saved schedule.
            cmbSchedule.DataSource = Enum.GetValues(typeof(SCAN_SCHEDULES));
            // The combo holds enum values, so SelectedItem matches the stored SCAN_SCHEDULES value
            // directly.
            cmbSchedule.SelectedItem = SettingsManager.GetScanSchedule();
            ShowNextScan();
            chkMinimizeOnExit.CheckedChanged += new System.EventHandler(this.chkMinimizeOnExit_CheckedChanged);
            chkRunAtStartup.CheckedChanged += new System.EventHandler(this.chkRunAtStartup_CheckedChanged);
            cmbSchedule.SelectedIndexChanged += new System.EventHandler(this.cmbSchedule_SelectedIndexChanged);
        }

        private void LiveAntiVirus_Shown(object sender, EventArgs e)
        {
            // The scheduled task starts the program with AUTORUN=1.
            if (Environment.GetCommandLineArgs().Contains("AUTORUN=1"))
            {
                // Shown fires after the main window is on screen, so the scan window opens over it
                // and the scan starts afterwards.
                LAVScanner scanner = new LAVScanner();
                scanner.Show();
                scanner.StartScan();
            }
        }

        private void ShowRegistrationStatus()
        {
            string state;
            // Any status other than the three named ones falls to "Invalid registration".
            switch (RegistrationManager.CheckRegistrationStatus())
            {
                case RegistrationStatus.Registered: state = "Registered"; break;
                case RegistrationStatus.Not_Registered: state = "Trial version"; break;
                case RegistrationStatus.Expired: state = "Expired"; break;
                default: state = "Invalid registration"; break;
            }
            // The application key is read fresh from the registry each time this runs.
            lblStatus.Text = string.Format("Licence: {0}\nApplication key: {1}", state, new RegistryManager().Read(Constants.APPKEY_NAME));
        }

        private void ShowNextScan()
        {
            string next = SettingsManager.GetNextScanSchedule();
            lblNextScan.Text = next.Length == 0 ? "No scan scheduled." : "Next scan: " + next;
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            // Trimmed, so an entry of only spaces counts as empty.
            string code = txtRegistrationCode.Text.Trim();
            if (code.Length == 0)
            {
                Common.ShowNotification("Enter your registration code.");
                return;
            }

            RegistryManager reg = new RegistryManager();
            bool valid;
            try
            {
                // The code is checked against the application key stored in the registry.
                valid = RegistrationManager.ValidateRegistrationCode(code, reg.Read(Constants.APPKEY_NAME));
            }
            catch (ArgumentOutOfRangeException)
            {
                // Too short for the code layout.
                valid = false;
            }

            if (!valid)
            {
                Common.ShowNotification("The registration code is not valid for this application key.");
                return;
            }

            // The registration time is stored as UTC ticks. || stops at the first failure, so a
            // failed code write skips the time write.
            if (!reg.Write(Constants.APPREGKEY_NAME, code) || !reg.Write(Constants.APPREG_NAME, DateTime.UtcNow.Ticks.ToString()))
            {
                Common.ShowNotification("Unable to read/write configuration settings.");
            }
            // Refreshed even after a failed write, so the label shows what the registry now holds.
            ShowRegistrationStatus();
        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            // Each click opens a new, separate scanner window.
            new LAVScanner().Show();
        }

        private void chkMinimizeOnExit_CheckedChanged(object sender, EventArgs e)
        {
            // On a failed save the checkbox keeps its new state and only a notification is shown.
            if (!SettingsManager.SetMinimizeOnExit(chkMinimizeOnExit.Checked))
                Common.ShowNotification("Unable to save the setting.");
        }

        private void chkRunAtStartup_CheckedChanged(object sender, EventArgs e)
        {
            if (!SettingsManager.SetAutoLoad(chkRunAtStartup.Checked))
                Common.ShowNotification("Unable to save the setting.");
        }

        private void cmbSchedule_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast holds because the DataSource is the enum's values.
            if (!SettingsManager.SetScanSchedule((SCAN_SCHEDULES)cmbSchedule.SelectedItem))
                Common.ShowNotification("Unable to save the setting.");
            ShowNextScan();
        }

        private void LiveAntiVirus_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With minimize on exit set, closing the window hides it to the tray; the tray menu's
            // Exit ends the program.
            if (!exiting && e.CloseReason == CloseReason.UserClosing && SettingsManager.IsMinimizeOnExit())
            {
                // Cancelling keeps the form alive so that a double-click on the tray icon can show
                // it again. Other close reasons, such as Windows shutting down, pass through.
                e.Cancel = true;
                // The tray icon borrows the form's icon and is visible only while the window is
                // hidden.
                trayIcon.Icon = this.Icon;
                trayIcon.Visible = true;
                Hide();
            }
        }

        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            trayIcon.Visible = false;
            Show();
        }

        private void trayExit_Click(object sender, EventArgs e)
        {
            // Set before Close, so FormClosing doesn't hide the window again.
            exiting = true;
            trayIcon.Visible = false;
            Close();
        }
    }
}
