/*
 * Reads INI text into one shared table of section name, then key, then value, so later calls add
 * to it. Lookups for missing entries give an empty string or null instead of throwing.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// INI settings ([SECTION] and KEY=VALUE lines). Each parsed file is added to what was read
/// before, and a later file's key replaces an earlier one.
/// </summary>
public class ConfigFileParser
{
    private static ConfigFileParser m_instance;

    private Dictionary<string, Dictionary<string, string>> m_sections = new Dictionary<string, Dictionary<string, string>>();

    public static ConfigFileParser Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new ConfigFileParser();
            }
            return m_instance;
        }
    }

    public void parseWithFileContent(string content)
    {
        // Stays null until the first header, so key lines before any header are skipped.
        Dictionary<string, string> section = null;
        foreach (string rawLine in content.Split('\n'))
        {
            string line = rawLine.Trim();
            // The test runs after Trim, so " [MESSAGE]\r" opens "MESSAGE"; a repeated header
            // reopens the existing section.
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                string name = line.Substring(1, line.Length - 2).Trim();
                if (!m_sections.TryGetValue(name, out section))
                {
                    section = new Dictionary<string, string>();
                    m_sections.Add(name, section);
                }
                continue;
            }
            int index = line.IndexOf('=');
            // Skips lines without '=' and lines starting with '=' (empty key); the split is at the
            // first '=', so "A=b=c" stores key "A" with value "b=c".
            if (section == null || index <= 0)
            {
                continue;
            }
            section[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
        }
    }

    public string getValue(string section, string key)
    {
        Dictionary<string, string> values;
        string value;
        if (m_sections.TryGetValue(section, out values) && values.TryGetValue(key, out value))
        {
            return value;
        }
        // A missing section and a missing key both answer "".
        return string.Empty;
    }

    public string[] getAll(string section)
    {
        Dictionary<string, string> values;
        if (!m_sections.TryGetValue(section, out values))
        {
            return null;
        }
        // Values come in the dictionary's order, with no keys.
        return new List<string>(values.Values).ToArray();
    }
}
