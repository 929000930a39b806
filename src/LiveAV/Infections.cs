/*
 * Record of one detection: the file's path, the reported virus name, the infection type and its
 * cleanup status, all kept as strings.
 */
namespace LiveAV
{
    public class Infections
    {        
        public string FilePath
        {
            get;
            set;
        }
        
        public string VirusName
        {
            get;
            set;
        }
        
        public string InfectionType
        {
            get;
            set;
        }
        
        public string CleanupStatus
        {
            get;
            set;
        }
    }
}
