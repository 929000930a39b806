/*
 * Shows the threats found by a scan in a two-column list and lets the user remove them. The host
 * sets InfectionList, and optionally callingForm and CloseMe, before the control loads, because
 * the Load handler fills the list from InfectionList and uses the registration status to decide
 * whether Fix Now can be used. Fix Now deletes each listed file or schedules it for deletion at
 * reboot. It then saves a copied report with a category per threat, passes the total and cleaned
 * counts back to callingForm, and offers a restart or confirms success. Cancel hands closing back
 * to the host through CloseMe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using CustomControls;
using Util;
using LiveAV;

namespace LiveAV
{
    public class LAVScanSummary : UserControl
    {
        private IContainer components;
        private Label lblDetailsTitle;
        private ListView lvThreats;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Button btnFixNow;
        private Button btnCancel;
        /// <summary>
        /// Read on Load and again by Fix Now, which overwrites each entry's CleanupStatus during
        /// cleanup.
        /// </summary>
        public List<Infections> InfectionList;
        public LAVScanner callingForm;
        /// <summary>
        /// Invoked by Cancel with no null check, so the host must assign it.
        /// </summary>
        public CloseSummary CloseMe;
        public SetInfectionCounts SetCounts;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout and wires both button clicks and the Load event; the images come
        /// from the control's resource file.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LAVScanSummary));
            this.lblDetailsTitle = new System.Windows.Forms.Label();
            this.lvThreats = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.btnFixNow = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblDetailsTitle
            // 
            this.lblDetailsTitle.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDetailsTitle.Image = ((System.Drawing.Image)(resources.GetObject("lblDetailsTitle.Image")));
            this.lblDetailsTitle.Location = new System.Drawing.Point(47, 40);
            this.lblDetailsTitle.Name = "lblDetailsTitle";
            this.lblDetailsTitle.Size = new System.Drawing.Size(559, 44);
            this.lblDetailsTitle.TabIndex = 1;
            this.lblDetailsTitle.Text = "Scan Summary";
            this.lblDetailsTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lvThreats
            // 
            this.lvThreats.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvThreats.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvThreats.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvThreats.FullRowSelect = true;
            this.lvThreats.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvThreats.Location = new System.Drawing.Point(47, 87);
            this.lvThreats.MultiSelect = false;
            this.lvThreats.Name = "lvThreats";
            this.lvThreats.Size = new System.Drawing.Size(559, 249);
            this.lvThreats.TabIndex = 37;
            this.lvThreats.UseCompatibleStateImageBehavior = false;
            this.lvThreats.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Threat";
            this.columnHeader1.Width = 216;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Affected File";
            this.columnHeader2.Width = 321;
            // 
            // btnFixNow
            // 
            this.btnFixNow.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnFixNow.BackgroundImage")));
            this.btnFixNow.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnFixNow.FlatAppearance.BorderSize = 0;
            this.btnFixNow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnFixNow.Location = new System.Drawing.Point(191, 357);
            this.btnFixNow.Name = "btnFixNow";
            this.btnFixNow.Size = new System.Drawing.Size(105, 44);
            this.btnFixNow.TabIndex = 38;
            this.btnFixNow.UseVisualStyleBackColor = true;
            this.btnFixNow.Click += new System.EventHandler(this.btnFixNow_Click);
            //
            // btnCancel
            //
            this.btnCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnCancel.BackgroundImage")));
            this.btnCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(356, 357);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(105, 44);
            this.btnCancel.TabIndex = 39;
            this.btnCancel.Text = "CANCEL";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // LAVScanSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnFixNow);
            this.Controls.Add(this.lvThreats);
            this.Controls.Add(this.lblDetailsTitle);
            this.Name = "LAVScanSummary";
            this.Size = new System.Drawing.Size(650, 424);
            this.Load += new System.EventHandler(this.LAVScanSummary_Load);
            this.ResumeLayout(false);

        }

        public LAVScanSummary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Function to show scan summary.
        /// </summary>
        private void ShowScanSummary()
        {
            // With no infections, Fix Now stays visible but disabled; with some, rows are added
            // and the registration status decides the button state.
            if (InfectionList != null && InfectionList.Count > 0)
            {
                lvThreats.FullRowSelect = true;
                ListViewExtender extender = new ListViewExtender(lvThreats);

                foreach (Infections infection in InfectionList)
                {
                    ListViewItem threatItem = lvThreats.Items.Add(infection.VirusName);
                    threatItem.SubItems.Add(infection.FilePath);
                }

                RegistrationStatus status = RegistrationManager.CheckRegistrationStatus();
                // Display messages for Trial and Expired version users.
                if (status != RegistrationStatus.Expired && status != RegistrationStatus.Invalid_Registration)
                {
                    // Trial users (Not_Registered) get a notice but can still fix; the expired or
                    // invalid branch only shows its notice and does not touch the button.
                    if (status == RegistrationStatus.Not_Registered)
                        Common.ShowNotification(Constants.TRIAL_PERIOD_MESSAGE);
                    btnFixNow.Visible = true;
                    btnFixNow.Enabled = true;
                }
                else
                {
                    Common.ShowNotification(Constants.VALIDATION_EXPIRED_MESSAGE);
                }
            }
            else
            {
                btnFixNow.Visible = true;
                btnFixNow.Enabled = false;
            }
        }

        /// <summary>
        /// Maps a threat name to a category by case-insensitive substring tests taken in order, so
        /// the first match wins: "Adware.Worm" gives "Popup Virus" because adware is tested before
        /// worm, and a name matching nothing falls back to "File Scanner".
        /// </summary>
        private string GetInfectionType(string virusName)
        {
            if (virusName.ToLower().Contains("spy"))
                return "File Scanner";
            else if (virusName.ToLower().Contains("trogen"))
                return "File Scanner";
            else if (virusName.ToLower().Contains("adware") || virusName.ToLower().Contains("rootkit"))
                return "Popup Virus";
            else if (virusName.ToLower().Contains("lnk") || virusName.ToLower().Contains("link"))
                return "Link Scanner";
            else if (virusName.ToLower().Contains("worm"))
                return "File Scanner";
            else if (virusName.ToLower().Contains("backdoor"))
                return "Web Protection";
            else return "File Scanner";
        }

        /// <summary>
        /// Event handler of FixNow Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFixNow_Click(object sender, EventArgs e)
        {
            // Disabled for the whole run so a second click cannot start another pass over the same
            // list.
            btnFixNow.Enabled = false;
            bool RestartPrompt = false;
            int CleanedupCount = 0;
            ConfigurationManager cManager = new ConfigurationManager();
            foreach (Infections infection in InfectionList)
            {
                // Entries whose path is "n/a" in any letter case are skipped and keep their
                // previous CleanupStatus, but they still count toward the total reported later.
                if (infection.FilePath.ToLower() == "n/a")
                    continue;

                try
                {
                    File.Delete(infection.FilePath);
                    infection.CleanupStatus = "Removed";
                    CleanedupCount += 1;
                }
                catch (Exception)
                {
                    // MoveFileEx with a null target and DelayUntilReboot asks Windows to delete
                    // the file at the next restart; if that also fails, the path goes on the
                    // system exclusion list.
                    if (!NativeMethods.MoveFileEx(infection.FilePath, null, MoveFileFlags.DelayUntilReboot))
                    {
                        infection.CleanupStatus = "Error Removing Infection";
                        cManager.AddToSystemExclusionList(infection.FilePath, EXCLUSION_ITEM_TYPE.FILE);
                    }
                    else
                    {
                        infection.CleanupStatus = "Delete on Re-boot";
                        RestartPrompt = true;
                        // Scheduled deletions count as cleaned, so with three threats where one is
                        // N/A, one is deleted and one is scheduled, the counts sent are 3 and 2.
                        CleanedupCount += 1;
                    }
                }
            }
            // Rows are cleared after cleanup and not refilled, so the list is empty once fixing
            // ends.
            lvThreats.Items.Clear();

            // The report gets fresh copies carrying the derived InfectionType, so the category is
            // never written back into InfectionList.
            List<Infections> clonedInfectionList = new List<Infections>();
            foreach (Infections infection in InfectionList)
            {
                clonedInfectionList.Add(new Infections { FilePath = infection.FilePath, VirusName = infection.VirusName, InfectionType = GetInfectionType(infection.VirusName), CleanupStatus = infection.CleanupStatus });
            }

            cManager.AddScanReport(clonedInfectionList);
            if (callingForm != null)
                callingForm.SetInfectionCounts(InfectionList.Count, CleanedupCount);
            // Only a scheduled deletion leads to the restart offer; every other outcome shows the
            // success notice.
            if (RestartPrompt == true)
            {
                if (Common.ShowNotification("Your computer needs to be restarted to complete the cleanup. Do you want to restart your machine now?", "Restart", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    NativeMethods.ExitWindowsEx(2, 0);//Reboot
                }
            }
            else
            {
                Common.ShowNotification("Infections cleaned successfully.");
            }
            // Re-enabled after the notifications return, which lets the user run the pass again.
            btnFixNow.Enabled = true;
        }

        private void LAVScanSummary_Load(object sender, EventArgs e)
        {
            ShowScanSummary();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            CloseMe();
        }
    }
}
