/*
 * Carries counts of infected and cleaned items, plus the last scan time kept as a string.
 */
namespace LiveAV
{
    public class ScanSummary
    {
        public int InfectedItemCount
        {
            get;
            set;
        }

        public int CleanedItemCount
        {
            get;
            set;
        }

        public string LastScan
        {
            get;
            set;
        }
    }
}
