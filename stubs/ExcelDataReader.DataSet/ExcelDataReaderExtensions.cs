// Stand-in for the ExcelDataReader.DataSet package, which is not served here: only the members
// that PelnoVex calls, built on the real ExcelDataReader reader. Each sheet becomes a DataTable
// named as the sheet; with UseHeaderRow the first row names the columns.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataSet = new DataSet();
            reader.Reset();

            do
            {
                var tableConfiguration = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                var table = new DataTable(reader.Name);
                var isFirstRow = true;

                while (reader.Read())
                {
                    if (isFirstRow)
                    {
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var header = tableConfiguration.UseHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                            // Every column is added with type object whatever its values, whereas
                            // the ExcelDataReader.DataSet package sets each column's type from its
                            // data unless UseColumnDataType is turned off.
                            table.Columns.Add(string.IsNullOrEmpty(header) || table.Columns.Contains(header) ? $"Column{i}" : header, typeof(object));
                        }

                        isFirstRow = false;

                        if (tableConfiguration.UseHeaderRow)
                        {
                            continue;
                        }
                    }

                    var values = new object[table.Columns.Count];
                    for (var i = 0; i < values.Length && i < reader.FieldCount; i++)
                    {
                        values[i] = reader.GetValue(i);
                    }

                    table.Rows.Add(values);
                }

                dataSet.Tables.Add(table);
            }
            while (reader.NextResult());

            return dataSet;
        }
    }
}
