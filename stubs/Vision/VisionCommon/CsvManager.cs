// Stand-in for the program's log storage (VisionCommon): one CSV file per subsystem, day and data
// kind in the log folder, rows read back into the item type by property name; and the base of the
// item managers, which stamp each log row with the time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace VisionCommon
{
    public enum eSaveDataType { Raw, BCR, PatternResult, PatternDistanceResults, OffsetResult, Calibration, CalLog, AutoFocus, CENTERTUNING, VisionRepeat }

    public class CsvManager
    {
        static readonly object _Lock = new object();

        /// <summary>Appends one item, or every item of a list, as rows of today's file.</summary>
        public void SaveCsv(SubSysInfo subSysInfo, object itemOrItems, eSaveDataType dataType)
        {
            var items = itemOrItems is IEnumerable list && !(itemOrItems is string) ? list.Cast<object>().ToList() : new List<object> { itemOrItems };
            if (items.Count == 0)
            {
                return;
            }
            var properties = Columns(items[0].GetType());
            string path = GetPath(subSysInfo, DateTime.Now, dataType);
            lock (_Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var text = new StringBuilder();
                if (!File.Exists(path))
                {
                    text.AppendLine(string.Join(",", properties.Select(p => p.Name)));
                }
                foreach (var item in items)
                {
                    text.AppendLine(string.Join(",", properties.Select(p => Quote(Convert.ToString(p.GetValue(item), CultureInfo.InvariantCulture)))));
                }
                File.AppendAllText(path, text.ToString());
            }
        }

        /// <summary>The rows of that day's file, or an empty list when there is none.</summary>
        public List<T> LoadCsv<T>(SubSysInfo subSysInfo, DateTime date, eSaveDataType dataType) where T : new()
        {
            var result = new List<T>();
            string path = GetPath(subSysInfo, date, dataType);
            if (!File.Exists(path))
            {
                return result;
            }
            string[] lines;
            lock (_Lock)
            {
                lines = File.ReadAllLines(path);
            }
            if (lines.Length == 0)
            {
                return result;
            }
            var header = Split(lines[0]);
            var properties = header.Select(name => typeof(T).GetProperty(name)).ToArray();
            foreach (var line in lines.Skip(1).Where(l => l.Length > 0))
            {
                var values = Split(line);
                var item = new T();
                for (int i = 0; i < properties.Length && i < values.Count; i++)
                {
                    var property = properties[i];
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(item, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromString(null, CultureInfo.InvariantCulture, values[i]));
                    }
                }
                result.Add(item);
            }
            return result;
        }

        public static string GetPath(SubSysInfo subSysInfo, DateTime date, eSaveDataType dataType) =>
            Path.Combine(VisionEnv.AuroraEnv.LogFolder, subSysInfo.GetKey(), $"{date:yyyyMMdd}_{dataType}.csv");

        static List<System.Reflection.PropertyInfo> Columns(Type type) =>
            type.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsPlain(p.PropertyType)).ToList();

        static bool IsPlain(Type type) =>
            type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
            || (Nullable.GetUnderlyingType(type) is Type inner && IsPlain(inner));

        static string Quote(string value) => value.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";

        static List<string> Split(string line)
        {
            var values = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
                else if (c == '"') quoted = !quoted;
                else if (c == ',' && !quoted) { values.Add(current.ToString()); current.Clear(); }
                else current.Append(c);
            }
            values.Add(current.ToString());
            return values;
        }
    }

    public class ItemManagerBase
    {
        /// <summary>The time a log row is made, to the millisecond.</summary>
        protected static string GetTimeStamp(SubSysInfo subSysInfo, object item) => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    }
}
