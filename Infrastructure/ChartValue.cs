/*
 * One measured point of a plot: its time, its index in the history (the x value) and the value.
 * SaveChartDataToFile writes a whole history to a CSV file in the user's documents folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using OxyPlot;

namespace Infrastructure;

public class ChartValue : IDataPointProvider
{
    public DateTime Time { get; }
    public double Index { get; }
    public double Value { get; }

    public ChartValue(Tuple<DateTime, double, double> value)
    {
        (Time, Index, Value) = value;
    }

    public DataPoint GetDataPoint() => new DataPoint(Index, Value);
}

public static class ChartValueExtensions
{
    public static void SaveChartDataToFile(this List<ChartValue> values, string label, string shortName)
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), $"{label}_{shortName}_{DateTime.Now:yyyyMMddHHmmss}.csv");
        var lines = values.Select(x => string.Join(";", x.Time.ToString("yyyy-MM-dd HH:mm:ss,fff"), x.Index.ToString(CultureInfo.InvariantCulture), x.Value.ToString(CultureInfo.InvariantCulture)));
        File.WriteAllLines(path, new[] { $"Time;Index;{label}" }.Concat(lines));
    }

    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
}
