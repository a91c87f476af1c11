/*
 * Reads and writes key=value entries under bracketed sections of setting.ini in the given folder.
 * Every call rereads the whole file, and SetIniValue rewrites it whole. Section and key names
 * match without regard to case. A key is found by first locating its section header and then
 * scanning only the lines up to the next header. A missing file reads as having no lines.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FSiOSvr
{
    /// <summary>
    /// 프로그램 데이터 폴더의 setting.ini 를 읽고 씀.
    /// </summary>
    class INIUtil
    {
        /// <summary>
        /// Fixed at construction; SetIniValue writes here without creating the folder, so
        /// File.WriteAllLines throws if the folder is missing.
        /// </summary>
        private string iniPath;

        public INIUtil(string folderPath)
        {
            iniPath = Path.Combine(folderPath, "setting.ini");
        }

        // 값이 없으면 빈 문자열
        public string GetIniValue(string section, string key)
        {
            // With duplicate sections or keys the first match wins; a missing section gives -1,
            // which findKeyLine turns into -1 and so "".
            List<string> lines = readLines();
            int keyLine = findKeyLine(lines, findSectionLine(lines, section), key);
            if (keyLine < 0)
                return "";

            string line = lines[keyLine];
            // Everything after the first '=' is trimmed and kept, so "toFile = false " gives
            // "false" and "a=b=c" gives "b=c".
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        public void SetIniValue(string section, string key, string value)
        {
            List<string> lines = readLines();
            int sectionLine = findSectionLine(lines, section);
            if (sectionLine < 0)
            {
                // A missing section is appended after the last line of the file.
                lines.Add("[" + section + "]");
                sectionLine = lines.Count - 1;
            }

            int keyLine = findKeyLine(lines, sectionLine, key);
            if (keyLine >= 0)
            {
                // The whole line is replaced, so the old spacing around '=' is lost.
                lines[keyLine] = key + "=" + value;
            }
            else
            {
                // Places the new key after the section's last line, before the next header: in
                // "[log]", "toFile=false", "[x]", a new log key goes in at index 2.
                int insertAt = sectionLine + 1;
                while (insertAt < lines.Count && !lines[insertAt].TrimStart().StartsWith("["))
                    insertAt++;
                lines.Insert(insertAt, key + "=" + value);
            }

            File.WriteAllLines(iniPath, lines.ToArray());
        }

        private List<string> readLines()
        {
            if (!File.Exists(iniPath))
                return new List<string>();
            return new List<string>(File.ReadAllLines(iniPath));
        }

        private int findSectionLine(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (string.Equals(lines[i].Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private int findKeyLine(List<string> lines, int sectionLine, string key)
        {
            if (sectionLine < 0)
                return -1;

            // Lines without '=', or starting with it (equalAt 0), never match a key.
            for (int i = sectionLine + 1; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                int equalAt = lines[i].IndexOf('=');
                if (equalAt > 0 && string.Equals(lines[i].Substring(0, equalAt).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
