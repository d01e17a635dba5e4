/*
 * Tells whether this machine's CPU is listed for its motherboard. The constructor reads the board
 * product and CPU name from the registry, then keeps the trimmed, lower-case text of each CPU
 * element in the profile named after the board, and CPUModelIsMatch checks the CPU name against
 * those entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace BRIVERIAGamingCenterXMLHelper
{
    // The board's tuning profile: its CPU elements each hold one CPU model.
    public class BRIVERIATurboGearConfiguration
    {
        private readonly string cpuName;
        private readonly List<string> cpuModels = new List<string>();

        public string LoadXMLFilePath { get; private set; }

        public BRIVERIATurboGearConfiguration(string configFolder, bool registry64)
        {
            string modelName;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registry64 ? RegistryView.Registry64 : RegistryView.Default))
            {
                modelName = ReadValue(baseKey, "HARDWARE\\DESCRIPTION\\System\\BIOS", "BaseBoardProduct");
                cpuName = ReadValue(baseKey, "HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0", "ProcessorNameString");
            }
            // Board Z370 gives ROGTurboGear_Z370.xml; with no such file the list stays empty and
            // nothing matches.
            LoadXMLFilePath = Path.Combine(configFolder, "ROGTurboGear_" + modelName + ".xml");
            if (File.Exists(LoadXMLFilePath))
            {
                XmlDocument document = new XmlDocument();
                document.Load(LoadXMLFilePath);
                foreach (XmlNode cpu in document.GetElementsByTagName("CPU"))
                    cpuModels.Add(cpu.InnerText.Trim().ToLower());
            }
        }

        private static string ReadValue(RegistryKey baseKey, string subKey, string name)
        {
            // A missing key or value yields an empty string, never null.
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
                return key == null ? string.Empty : key.GetValue(name, string.Empty).ToString();
        }

        public bool CPUModelIsMatch()
        {
            // Case-insensitive substring test: 'intel core i7-8086k' contains 'i7-8086k'.
            return cpuModels.Exists(model => cpuName.ToLower().Contains(model));
        }
    }
}
