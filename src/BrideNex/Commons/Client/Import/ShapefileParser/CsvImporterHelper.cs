using System.Globalization;
using System.Reflection;
using System.Text;

namespace BrideNex.Commons.Client.Import.ShapefileParser;

public static class CsvImporterHelper
{
    /// <summary>
    /// One T per row of a comma-separated file whose first line names the columns; a column is read into the
    /// property of the same name (any case), other columns are skipped. Null when a value does not read as its
    /// property's type.
    /// </summary>
    public static List<T> CsvImporterHelperParse<T>(byte[] content) where T : new()
    {
        var lines = Encoding.UTF8.GetString(content).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (lines.Length == 0)
        {
            return new();
        }

        var columns = lines[0].TrimStart('\uFEFF').Split(',')
            .Select(name => typeof(T).GetProperty(name.Trim(), BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance))
            .ToArray();
        try
        {
            return lines.Skip(1).Select(line =>
            {
                var item = new T();
                var values = line.Split(',');
                for (var i = 0; i < columns.Length && i < values.Length; i++)
                {
                    columns[i]?.SetValue(item, Convert.ChangeType(values[i].Trim(), columns[i].PropertyType, CultureInfo.InvariantCulture));
                }

                return item;
            }).ToList();
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
