// Stand-in for the EasyConfig library, which no package registry serves: a small working
// replacement written from its callers. It reads a plain text file of "[Group]" headers and
// "name = value" lines; arrays are comma-separated and numbers are read culture-invariant.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EasyConfig
{
    public class ConfigFile
    {
        public Dictionary<string, SettingsGroup> SettingGroups { get; private set; }

        public ConfigFile(string path)
        {
            SettingGroups = new Dictionary<string, SettingsGroup>();
            SettingsGroup group = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    group = new SettingsGroup();
                    SettingGroups[line.Substring(1, line.Length - 2).Trim()] = group;
                }
                else if (group != null && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    group.Settings[line.Substring(0, eq).Trim()] = new Setting(line.Substring(eq + 1).Trim());
                }
            }
        }
    }

    public class SettingsGroup
    {
        public Dictionary<string, Setting> Settings { get; private set; }

        public SettingsGroup()
        {
            Settings = new Dictionary<string, Setting>();
        }
    }

    public class Setting
    {
        private readonly string value;

        public Setting(string value)
        {
            this.value = value;
        }

        public bool GetValueAsBool() { return bool.Parse(value); }
        public int GetValueAsInt() { return int.Parse(value, CultureInfo.InvariantCulture); }
        public float GetValueAsFloat() { return float.Parse(value, CultureInfo.InvariantCulture); }
        public string GetValueAsString() { return value; }

        public string[] GetValueAsStringArray()
        {
            return value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        public int[] GetValueAsIntArray()
        {
            return GetValueAsStringArray().Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        public float[] GetValueAsFloatArray()
        {
            return GetValueAsStringArray().Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
