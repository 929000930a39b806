/*
 * Stores the exclusion list, past scan reports and last scan summary together in one XML file
 * under the roaming application data folder. Every public method loads the whole file, changes one
 * part and writes it all back. Nothing is cached between calls, so instances can be created and
 * dropped freely. A missing file reads as an empty Configuration, and writing creates the folder
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LiveAV;

namespace Util
{
    /// <summary>
    /// Keeps the system exclusion list, the scan reports and the last scan summary in one XML file
    /// under the user's application data folder.
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// Fixed when the type loads; the tests delete this file's folder to start clean.
        /// </summary>
        public static readonly string ConfigurationFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LiveAV", "LiveAV.xml");

        /// <summary>
        /// Contents of the file.
        /// </summary>
        public class Configuration
        {
            public List<ExclusionItem> ExclusionList = new List<ExclusionItem>();
            public List<List<Infections>> ScanReports = new List<List<Infections>>();
            public ScanSummary LastScanSummary;
        }

        /// <summary>
        /// One serializer for Configuration is shared by all instances.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Configuration));

        private Configuration Load()
        {
            // With no file yet, the result has empty lists and a null summary rather than an
            // error.
            if (!File.Exists(ConfigurationFile))
                return new Configuration();

            using (FileStream stream = File.OpenRead(ConfigurationFile))
            {
                return (Configuration)serializer.Deserialize(stream);
            }
        }

        private void Save(Configuration configuration)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationFile));
            // File.Create truncates an existing file, so the file always holds exactly the last
            // saved Configuration.
            using (FileStream stream = File.Create(ConfigurationFile))
            {
                serializer.Serialize(stream, configuration);
            }
        }

        public void AddToSystemExclusionList(string path, EXCLUSION_ITEM_TYPE type)
        {
            Configuration configuration = Load();
            // The type is stored as the enum member's name.
            configuration.ExclusionList.Add(new ExclusionItem { Path = path, Type = type.ToString() });
            Save(configuration);
        }

        public List<ExclusionItem> GetSystemExclusionList()
        {
            return Load().ExclusionList;
        }

        public void AddScanReport(List<Infections> infections)
        {
            Configuration configuration = Load();
            // Reports are appended, so older ones are kept.
            configuration.ScanReports.Add(infections);
            Save(configuration);
        }

        public void SaveScanSummary(ScanSummary summary)
        {
            Configuration configuration = Load();
            // Replaces the previous summary; only one is kept.
            configuration.LastScanSummary = summary;
            Save(configuration);
        }

        /// <summary>
        /// The last scan's totals, or null before the first scan.
        /// </summary>
        public ScanSummary GetScanSummary()
        {
            return Load().LastScanSummary;
        }
    }
}
