using System;
using System.Collections.Generic;
using System.IO;
using VeldaRel.Log;

namespace VeldaRel.Common.Win32
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers of one ini file. Section and key
    /// names match without regard to case, as with the Win32 profile functions; a missing file,
    /// section or key reads as the default.
    /// </summary>
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        public string IniReadValue(string section, string key, string defaultValue)
        {
            if (!File.Exists(_path))
            {
                return defaultValue;
            }
            var lines = File.ReadAllLines(_path);
            // FindKey returns -1 for a missing section too, so this one check covers both cases.
            var index = FindKey(lines, FindSection(lines, section), key);
            if (index < 0)
            {
                return defaultValue;
            }
            // The value is everything after the first '=', trimmed: "a = b=c" gives "b=c".
            return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Replaces the key's line, or adds it at the end of its section (the section at the end of
        /// the file). A failure is logged, not thrown.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            try
            {
                // The whole file is read and rewritten; every line but the key's own is written
                // back unchanged.
                var lines = new List<string>(File.Exists(_path) ? File.ReadAllLines(_path) : new string[0]);
                var sectionIndex = FindSection(lines.ToArray(), section);
                var line = key + "=" + value;
                if (sectionIndex < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(line);
                }
                else
                {
                    var index = FindKey(lines.ToArray(), sectionIndex, key);
                    if (index >= 0)
                    {
                        lines[index] = line;
                    }
                    else
                    {
                        var end = sectionIndex + 1;
                        while (end < lines.Count && !lines[end].Trim().StartsWith("["))
                        {
                            end++;
                        }
                        // Steps back over trailing blank lines so the new key follows the last
                        // entry and the blank line before the next header stays. For
                        // "[a]","x=1","","[b]", the new key goes in at index 2.
                        while (end > sectionIndex + 1 && lines[end - 1].Trim().Length == 0)
                        {
                            end--;
                        }
                        lines.Insert(end, line);
                    }
                }
                var dir = Path.GetDirectoryName(_path);
                // GetDirectoryName is empty for a bare file name, which is the current directory,
                // so there is nothing to create.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.WriteAllLines(_path, lines);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private static int FindSection(string[] lines, string section)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                var text = lines[i].Trim();
                // Spaces inside the brackets are ignored: "[ Main ]" matches "main".
                if (text.StartsWith("[") && text.EndsWith("]")
                    && string.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static int FindKey(string[] lines, int sectionIndex, string key)
        {
            if (sectionIndex < 0)
            {
                return -1;
            }
            for (int i = sectionIndex + 1; i < lines.Length; i++)
            {
                var text = lines[i].Trim();
                // Any line starting with '[' ends the section, so a key from a later section is
                // never matched.
                if (text.StartsWith("["))
                {
                    break;
                }
                var pos = text.IndexOf('=');
                // pos > 0 skips lines with no '=' or with nothing before it. With duplicate keys,
                // the first one wins.
                if (pos > 0 && string.Equals(text.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
