/*
 * Drives the LAVScanner form as a user would: it fills the folder box, clicks Scan and inspects
 * the LAVScanSummary control that the scan adds. It also checks the scan summary and exclusion
 * list saved by ConfigurationManager. The constructor plants an Eicar file in a subfolder next to
 * a clean text file, so a scan has exactly one hit. The fix test builds a summary by hand with
 * four entries, so that each cleanup outcome appears once. It then checks the statuses, the
 * pending-deletes and exit-requests files and the saved XML report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Util;
using Xunit;

namespace LiveAV.Tests
{
    public class ScanTests : CleanState
    {
        private readonly LAVScanner scanner = new LAVScanner();
        /// <summary>
        /// Full path of the planted Eicar file, compared against scan results and also used as an
        /// exclusion.
        /// </summary>
        private readonly string infected;

        public ScanTests()
        {
            infected = Path.Combine(Folder, "sub", "eicar.com");
            Directory.CreateDirectory(Path.GetDirectoryName(infected));
            File.WriteAllText(infected, Eicar);
            File.WriteAllText(Path.Combine(Folder, "clean.txt"), "nothing to see");
            // The form is shown once here, before any test clicks its buttons.
            scanner.Show();
        }

        private LAVScanSummary Scan(string folder)
        {
            Find<TextBox>(scanner, "txtFolder").Text = folder;
            Find<Button>(scanner, "btnScan").PerformClick();
            // Null when no summary was added, which is how a refused scan shows up.
            return scanner.Controls.OfType<LAVScanSummary>().SingleOrDefault();
        }

        [Fact]
        public void ScanListsTheInfectedFileOnlyAndCancelClosesTheSummary()
        {
            LAVScanSummary summary = Scan(Folder);

            Infections found = Assert.Single(summary.InfectionList);
            Assert.Equal(infected, found.FilePath);
            Assert.Equal("Eicar-Test-Signature", found.VirusName);
            Assert.Equal(new[] { Constants.TRIAL_PERIOD_MESSAGE + " [OK]" }, Messages);
            // The saved summary counts the single infection.
            Assert.Equal(1, new ConfigurationManager().GetScanSummary().InfectedItemCount);

            // Cancel must dispose the summary and also remove it from the scanner's controls.
            Find<Button>(summary, "btnCancel").PerformClick();
            Assert.True(summary.IsDisposed);
            Assert.Empty(scanner.Controls.OfType<LAVScanSummary>());
        }

        [Fact]
        public void ExcludedPathIsLeftOut()
        {
            // Excluding the file's own path removes the only hit.
            new ConfigurationManager().AddToSystemExclusionList(infected, EXCLUSION_ITEM_TYPE.FILE);

            Assert.Empty(Scan(Folder).InfectionList);
        }

        [Fact]
        public void NoScanWithoutAFolderOrWithoutDefinitions()
        {
            Assert.Null(Scan(""));

            // Moving the definitions file aside makes the scan refuse, and the finally block
            // restores it so later tests still find definitions.
            string main = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database", "main.cvd");
            File.Move(main, main + ".away");
            try
            {
                Assert.Null(Scan(Folder));
            }
            finally
            {
                File.Move(main + ".away", main);
            }
            // One message is expected for the empty folder and one for the missing definitions,
            // and neither run saves a summary.
            Assert.Equal(2, Messages.Count);
            Assert.Null(new ConfigurationManager().GetScanSummary());
        }

        [Fact]
        public void FixNowRemovesWhatItCanAndReportsEachOutcome()
        {
            string locked = Path.Combine(Folder, "sub");
            // A path beneath a plain file can never exist, which yields the removal error.
            string unreachable = Path.Combine(Folder, "clean.txt", "worm.exe");
            LAVScanSummary summary = new LAVScanSummary();
            summary.InfectionList = new List<Infections>
            {
                new Infections { FilePath = infected, VirusName = "Eicar-Test-Signature" },
                new Infections { FilePath = "N/A", VirusName = "Adware.Memory" },
                new Infections { FilePath = locked, VirusName = "Backdoor.Locked" },
                new Infections { FilePath = unreachable, VirusName = "Worm.Gone" },
            };
            // The summary is attached to the scanner by hand because no scan runs here.
            summary.callingForm = scanner;
            scanner.Controls.Add(summary);

            Find<Button>(summary, "btnFixNow").PerformClick();

            Assert.False(File.Exists(infected));
            // Expected outcomes in list order: the file is deleted, the N/A memory entry gets no
            // status, the folder is scheduled for deletion on reboot, and the unreachable path
            // gets an error.
            Assert.Equal(new[] { "Removed", null, "Delete on Re-boot", "Error Removing Infection" }, summary.InfectionList.Select(i => i.CleanupStatus));
            string configuration = Path.GetDirectoryName(ConfigurationManager.ConfigurationFile);
            Assert.Contains(locked, File.ReadAllLines(Path.Combine(configuration, "pending-deletes")));
            Assert.True(File.Exists(Path.Combine(configuration, "exit-requests")));
            // The path that failed ends up as the only exclusion.
            Assert.Equal(unreachable, new ConfigurationManager().GetSystemExclusionList().Single().Path);

            XElement report = XDocument.Load(ConfigurationManager.ConfigurationFile).Descendants("ArrayOfInfections").Single();
            // Each report entry stores an InfectionType: file paths read File Scanner, the N/A
            // entry reads Popup Virus and the folder entry reads Web Protection.
            Assert.Equal(new[] { "File Scanner", "Popup Virus", "Web Protection", "File Scanner" }, report.Elements().Select(i => (string)i.Element("InfectionType")));
            Assert.Equal(new[] { "Removed", null, "Delete on Re-boot", "Error Removing Infection" }, report.Elements().Select(i => (string)i.Element("CleanupStatus")));

            ScanSummary counts = new ConfigurationManager().GetScanSummary();
            // Four found and two cleaned: the removed file and the folder deleted on reboot, which
            // is why the last message asks to restart.
            Assert.Equal(4, counts.InfectedItemCount);
            Assert.Equal(2, counts.CleanedItemCount);
            Assert.Equal("Your computer needs to be restarted to complete the cleanup. Do you want to restart your machine now? [Yes/No]", Messages.Last());
        }
    }
}
