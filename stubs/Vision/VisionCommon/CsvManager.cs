// Stand-in for the program's CSV log store (VisionCommon.CsvManager): one CSV file per subsystem,
// day and data kind in the log folder; rows are read back into the item type by property name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace VisionCommon
{
    public enum eSaveDataType { Raw, BCR, PatternResult, OffsetResult, PatternDistanceResults, Calibration, CalLog, AutoFocus, CENTERTUNING, VisionRepeat }

    public class CsvManager
    {
        static readonly object _lock = new object();

        public string GetCsvPath(SubSysInfo subSysInfo, DateTime date, eSaveDataType dataType) =>
            Path.Combine(VisionEnv.AuroraEnv.LogFolder, date.ToString("yyyyMMdd"), $"{subSysInfo.GetKey()}_{dataType}.csv");

        /// <summary>
        /// Appends one item, or each item of a collection, as rows to today's file, with a header
        /// row (the item type's property names) when the file is new.
        /// </summary>
        public void SaveCsv<T>(SubSysInfo subSysInfo, T itemOrItems, eSaveDataType dataType)
        {
            var rows = itemOrItems is System.Collections.IEnumerable items && !(itemOrItems is string)
                ? items.Cast<object>().ToList()
                : new List<object> { itemOrItems };
            if (rows.Count == 0)
            {
                return;
            }
            var props = rows[0].GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();
            string path = GetCsvPath(subSysInfo, DateTime.Now, dataType);
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var sb = new StringBuilder();
                if (!File.Exists(path))
                {
                    sb.AppendLine(string.Join(",", props.Select(p => Quote(p.Name))));
                }
                foreach (var row in rows)
                {
                    sb.AppendLine(string.Join(",", props.Select(p => Quote(Convert.ToString(p.GetValue(row), CultureInfo.InvariantCulture)))));
                }
                File.AppendAllText(path, sb.ToString());
            }
        }

        /// <summary>The rows of that day, or an empty list when there is no file.</summary>
        public List<T> LoadCsv<T>(SubSysInfo subSysInfo, DateTime date, eSaveDataType dataType) where T : new()
        {
            var result = new List<T>();
            string path = GetCsvPath(subSysInfo, date, dataType);
            string[] lines;
            lock (_lock)
            {
                if (!File.Exists(path))
                {
                    return result;
                }
                lines = File.ReadAllLines(path);
            }
            if (lines.Length == 0)
            {
                return result;
            }
            var header = Split(lines[0]);
            var props = header.Select(h => typeof(T).GetProperty(h)).ToList();
            foreach (var line in lines.Skip(1).Where(l => l.Length > 0))
            {
                var cells = Split(line);
                var item = new T();
                for (int i = 0; i < props.Count && i < cells.Count; i++)
                {
                    var prop = props[i];
                    if (prop != null && prop.CanWrite)
                    {
                        prop.SetValue(item, TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromString(null, CultureInfo.InvariantCulture, cells[i]));
                    }
                }
                result.Add(item);
            }
            return result;
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\"", "\"\"") + "\"";

        static List<string> Split(string line)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { cell.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else cell.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { cells.Add(cell.ToString()); cell.Clear(); }
                else cell.Append(c);
            }
            cells.Add(cell.ToString());
            return cells;
        }
    }
}
