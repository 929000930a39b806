/*
 * Runs clamscan over the chosen folder as a hidden child process, turns its report lines into
 * Infections, and shows them in a LAVScanSummary added inside this window. StartScan checks the
 * folder box and the threat definitions first, then waits on the UI thread for clamscan to finish.
 * Findings whose path is on the system exclusion list are dropped before counting. The count is
 * stored through ConfigurationManager as the last scan summary, which the constructor reads back
 * into the last-scan label the next time the window opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Util;

namespace LiveAV
{
    /// <summary>
    /// Scans a folder with ClamAV's clamscan and shows what it found in a LAVScanSummary; keeps and
    /// shows the totals of the last scan.
    /// </summary>
    public class LAVScanner : Form
    {
        private Label lblFolder;
        private TextBox txtFolder;
        private Button btnScan;
        private Label lblLastScan;

        private void InitializeComponent()
        {
            this.lblFolder = new System.Windows.Forms.Label();
            this.txtFolder = new System.Windows.Forms.TextBox();
            this.btnScan = new System.Windows.Forms.Button();
            this.lblLastScan = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblFolder
            // 
            this.lblFolder.Location = new System.Drawing.Point(47, 40);
            this.lblFolder.Name = "lblFolder";
            this.lblFolder.Size = new System.Drawing.Size(100, 23);
            this.lblFolder.Text = "Folder to scan:";
            // 
            // txtFolder
            // 
            this.txtFolder.Location = new System.Drawing.Point(150, 40);
            this.txtFolder.Name = "txtFolder";
            this.txtFolder.Size = new System.Drawing.Size(340, 23);
            this.txtFolder.TabIndex = 0;
            // 
            // btnScan
            // 
            this.btnScan.Location = new System.Drawing.Point(500, 37);
            this.btnScan.Name = "btnScan";
            this.btnScan.Size = new System.Drawing.Size(105, 28);
            this.btnScan.TabIndex = 1;
            this.btnScan.Text = "Scan";
            this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
            // 
            // lblLastScan
            // 
            this.lblLastScan.Location = new System.Drawing.Point(47, 90);
            this.lblLastScan.Name = "lblLastScan";
            this.lblLastScan.Size = new System.Drawing.Size(559, 23);
            // 
            // LAVScanner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(650, 424);
            this.Controls.Add(this.lblFolder);
            this.Controls.Add(this.txtFolder);
            this.Controls.Add(this.btnScan);
            this.Controls.Add(this.lblLastScan);
            this.Name = "LAVScanner";
            this.Text = "LiveAV Scan";
            this.ResumeLayout(false);
        }

        public LAVScanner()
        {
            InitializeComponent();
            // The folder box starts at the user's profile folder.
            txtFolder.Text = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Shows the summary stored by the last SetInfectionCounts, which may come from an
            // earlier run of the program.
            ShowLastScan(new ConfigurationManager().GetScanSummary());
        }

        private void ShowLastScan(ScanSummary summary)
        {
            // A null summary means ConfigurationManager has never saved one.
            lblLastScan.Text = summary == null ? "No scan yet." : string.Format("Last scan: {0}, {1} infected, {2} cleaned",
                summary.LastScan, summary.InfectedItemCount, summary.CleanedItemCount);
        }

        /// <summary>
        /// Keeps the totals of the last scan and shows them.
        /// </summary>
        public void SetInfectionCounts(int infected, int cleaned)
        {
            // LastScan is stored as text in the current culture's date format, so it is later
            // shown exactly as written here.
            ScanSummary summary = new ScanSummary { InfectedItemCount = infected, CleanedItemCount = cleaned, LastScan = DateTime.Now.ToString() };
            // Saved before it is shown, so the file the constructor reads matches the label.
            new ConfigurationManager().SaveScanSummary(summary);
            ShowLastScan(summary);
        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            StartScan();
        }

        /// <summary>
        /// Scans the folder in the box and shows a summary of the infections found, less the paths on
        /// the system exclusion list.
        /// </summary>
        public void StartScan()
        {
            if (string.IsNullOrEmpty(txtFolder.Text))
            {
                Common.ShowNotification("Choose a folder to scan.");
                return;
            }

            if (!Common.CheckThreatDefinitions())
            {
                Common.ShowNotification("Threat definitions are missing. Update them before scanning.");
                return;
            }

            // The database folder is found beside the program rather than in the current
            // directory, so a start from another folder, as by the scheduled task, still finds it.
            string database = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database");
            // -r recurses into subfolders, --infected prints only infected files and --no-summary
            // drops the totals block. Both paths are quoted so that spaces in them survive.
            ProcessStartInfo startInfo = new ProcessStartInfo("clamscan",
                string.Format("--database=\"{0}\" -r --infected --no-summary \"{1}\"", database, txtFolder.Text));
            // UseShellExecute must be false for the streams to be redirected.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            string output;
            try
            {
                using (Process scan = Process.Start(startInfo))
                {
                    // Standard error is drained in the background while standard output is read
                    // here. Reading the two streams one after the other could stall if clamscan
                    // filled the error pipe while this code waits on the output.
                    System.Threading.Tasks.Task<string> errors = scan.StandardError.ReadToEndAsync();
                    output = scan.StandardOutput.ReadToEnd();
                    scan.WaitForExit();
                    // clamscan exits 0 when nothing is found, 1 when something is found and 2 on
                    // error, so only 2 counts as a failure.
                    if (scan.ExitCode == 2)
                    {
                        Common.ShowNotification("The scan failed: " + errors.Result);
                        return;
                    }
                }
            }
            catch (Win32Exception ex)
            {
                // Process.Start raises this when clamscan can't be launched, for example when it
                // isn't on the PATH.
                Common.ShowNotification("The scanner could not be started: " + ex.Message);
                return;
            }

            // Matching is exact: the set uses the default string comparison, so a finding is
            // dropped only when its path equals an excluded item's Path character for character,
            // case included.
            HashSet<string> excluded = new HashSet<string>(new ConfigurationManager().GetSystemExclusionList().Select(item => item.Path));
            List<Infections> infections = new List<Infections>();
            // A trailing '\r' is stripped from each line so that Windows line ends don't break the
            // " FOUND" test.
            foreach (string line in output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.EndsWith(" FOUND")))
            {
                // Example: for "C:\x\y.txt: Sig FOUND" (21 chars) the last ": " is at 10. The path
                // is "C:\x\y.txt", and the name starts at 12 with length 21 - 10 - 2 - 6 = 3,
                // giving "Sig". Taking the last ": " keeps a path that itself contains ": " whole.
                int separator = line.LastIndexOf(": ", StringComparison.Ordinal);
                string path = line.Substring(0, separator);
                if (!excluded.Contains(path))
                {
                    infections.Add(new Infections { FilePath = path, VirusName = line.Substring(separator + 2, line.Length - separator - 2 - " FOUND".Length) });
                }
            }

            // Only the count left after exclusions is stored, and the cleaned count is always 0
            // here.
            SetInfectionCounts(infections.Count, 0);

            LAVScanSummary summary = new LAVScanSummary();
            summary.InfectionList = infections;
            summary.callingForm = this;
            // CloseMe lets the summary remove itself from this form's controls and release its
            // resources.
            summary.CloseMe = delegate
            {
                Controls.Remove(summary);
                summary.Dispose();
            };
            Controls.Add(summary);
            // Raised in z-order so that it is drawn above the folder controls.
            summary.BringToFront();
        }
    }
}
