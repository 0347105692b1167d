/*
 * Stores lists of SampleConfig as XML, one file per driver series and bus type, under a folder
 * fixed at construction. Reading a missing file yields an empty sequence. Saving creates the
 * folder if needed, overwrites the file, and leaves out the shared QuickConfig.
 */
using CyleMex.Resource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CyleMex.Wave
{
    /// <summary>
    /// Keeps the saved sample setups, one XML file a drive series and bus type.
    /// </summary>
    public class SampleConfigManager
    {
        private readonly string folder;
        /// <summary>
        /// A single serializer is built per manager and reused for every read and write.
        /// </summary>
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(List<SampleConfig>));

        public SampleConfigManager()
            : this(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + StringResource.AppName)
        {
        }

        public SampleConfigManager(string folder)
        {
            this.folder = folder;
        }

        public IEnumerable<SampleConfig> GetSampleConfig(int driverSeries, int busType)
        {
            var path = GetPath(driverSeries, busType);
            if (!File.Exists(path))
            {
                // A missing file is treated as having no saved setups instead of being an error; a
                // malformed file still makes Deserialize throw.
                return Enumerable.Empty<SampleConfig>();
            }
            using (var stream = File.OpenRead(path))
            {
                return (List<SampleConfig>)serializer.Deserialize(stream);
            }
        }

        public void Save(IEnumerable<SampleConfig> configs, int driverSeries, int busType)
        {
            // CreateDirectory does nothing when the folder already exists, so it is safe to call
            // on every save.
            Directory.CreateDirectory(folder);
            // File.Create truncates any existing file, so each save replaces the whole list for
            // that series and bus type.
            using (var stream = File.Create(GetPath(driverSeries, busType)))
            {
                // SampleConfig has no equality override, so this compares references: only the
                // QuickConfig instance itself is skipped, and a copy with the same values is still
                // saved.
                serializer.Serialize(stream, configs.Where(c => c != SampleConfig.QuickConfig).ToList());
            }
        }

        private string GetPath(int driverSeries, int busType)
        {
            // For example, series 3 with bus type 1 maps to SampleConfig_3_1.xml inside the
            // folder.
            return Path.Combine(folder, string.Format("SampleConfig_{0}_{1}.xml", driverSeries, busType));
        }
    }
}
