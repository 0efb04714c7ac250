/*
 * Parses INI lines into one case-insensitive map keyed by section and key joined with a newline,
 * so Port=5000 under [PTT] is found by GetKeyValue("PTT", "Port"). An absent key gives an empty
 * string, not null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CalriNia
{
    public class IniFile
    {
        Dictionary<String, String> keys = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

        public void Load(String path)
        {
            String section = "";
            foreach (String raw in File.ReadAllLines(path))
            {
                String line = raw.Trim();
                // Header lines switch the current section. Other lines need a name before '=' and
                // must not start with ';', and a repeated key keeps its last value.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (line.IndexOf('=') > 0 && !line.StartsWith(";"))
                    keys[section + "\n" + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public String GetKeyValue(String section, String key)
        {
            String value;
            return keys.TryGetValue(section + "\n" + key, out value) ? value : "";
        }
    }
}
