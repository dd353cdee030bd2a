/*
 * Loads tabular data from a configured source into a DataTable. GetData picks a loader by the
 * source's TypeId: plain text files, delimited files, MySQL and SQL Server queries, or Excel
 * workbooks. Any other type yields null. The file loaders read the whole file at once, and when
 * the header flag is set they name the columns from the first line. The database loaders build a
 * connection string from the source's fields and return the first result set.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using ExcelDataReader;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace PelnoVex.Shared.Services
{
    public class DataSourceService
    {
        public DataTable GetData(DataSource dataSource)
        {
            switch (dataSource.TypeId)
            {
                case (int)Enums.DataSourceType.TextFile:
                    return GetFromTextFile(dataSource);
                case (int)Enums.DataSourceType.CsvFile:
                    return GetFromCsvFile(dataSource);
                case (int)Enums.DataSourceType.MySqlDb:
                    return GetFromMySql(dataSource);
                case (int)Enums.DataSourceType.MsSqlDb:
                    return GetFromSqlServer(dataSource);
                case (int)Enums.DataSourceType.ExcelFile:
                    return GetFromExcelFile(dataSource);
            }
            return null;
        }
        /// <summary>
        /// Each non-blank line becomes one row in a single string column. With the header flag set,
        /// the first line names that column and is left out of the rows; otherwise the column is
        /// named Column1. An empty file makes fileContent[0] throw in the header case.
        /// </summary>
        private DataTable GetFromTextFile(DataSource dataSource)
        {
            var fileContent = File.ReadAllLines(dataSource.FilePath);
            DataTable dataTable = new DataTable("TextFileData");

            if (dataSource.FileHasHeaderRow == true)
            {
                dataTable.Columns.Add(fileContent[0], typeof(string));

                foreach (string s in fileContent.Skip(1).Where(t => !string.IsNullOrWhiteSpace(t)))
                {
                    dataTable.Rows.Add(s);
                }
            }
            else
            {
                dataTable.Columns.Add("Column1");

                foreach (string s in fileContent.Where(t => !string.IsNullOrWhiteSpace(t)))
                {
                    dataTable.Rows.Add(s);
                }
            }

            return dataTable;
        }

        private DataTable GetFromCsvFile(DataSource dataSource)
        {
            // Only the first character of FileFieldDelimiter is used, so "; " splits on ';'. An
            // unset or empty value keeps the comma.
            var delimiter = ',';

            if (!string.IsNullOrEmpty(dataSource.FileFieldDelimiter))
            {
                delimiter = dataSource.FileFieldDelimiter[0];
            }

            var fileContent = File.ReadAllLines(dataSource.FilePath);
            DataTable dataTable = new DataTable("CsvFileData");

            if (dataSource.FileHasHeaderRow == true)
            {
                //headers
                foreach (string s in fileContent[0].Split(delimiter))
                {
                    // A repeated header name makes Columns.Add throw DuplicateNameException.
                    dataTable.Columns.Add(s, typeof(string));
                }

                foreach (string s in fileContent.Skip(1).Where(t => !string.IsNullOrWhiteSpace(t)))
                {
                    // Each split line fills the columns in order. A line with more fields than
                    // columns makes Rows.Add throw, and a shorter line leaves the remaining cells
                    // empty.
                    dataTable.Rows.Add(s.Split(delimiter));
                }
            }
            else
            {
                // The column count comes from the first line alone. For example, "a,b,c" yields
                // Column1, Column2 and Column3, and that first line is still read as data below.
                var columnIndex = 1;

                foreach (string s in fileContent[0].Split(delimiter))
                {
                    dataTable.Columns.Add($"Column{columnIndex}", typeof(string));
                    columnIndex++;
                }

                foreach (string s in fileContent.Where(t => !string.IsNullOrWhiteSpace(t)))
                {
                    dataTable.Rows.Add(s.Split(delimiter));
                }
            }

            return dataTable;
        }

        private DataTable GetFromMySql(DataSource dataSource)
        {
            // A null DatabasePort falls back to MySQL's default port, 3306.
            var connectionString = $"server={dataSource.DatabaseServer};port={dataSource.DatabasePort ?? 3306};database={dataSource.DatabaseName};"
                                  + $"userid={dataSource.DatabaseUser};password={dataSource.DatabasePassword};persistsecurityinfo=True";

            DataSet dataSet = new DataSet();

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                var dataAdapter = new MySqlDataAdapter
                {
                    SelectCommand = new MySqlCommand(dataSource.DatabaseQuery, connection)
                };

                // Fill opens and closes the connection by itself, and the filled table stays
                // usable after the connection is disposed.
                dataAdapter.Fill(dataSet);

                return dataSet.Tables[0];
            }
        }

        private DataTable GetFromSqlServer(DataSource dataSource)
        {
            var connectionString = $"data source={dataSource.DatabaseServer};initial catalog={dataSource.DatabaseName};";

            // Credentials are used only when both user and password are non-empty. Otherwise the
            // Windows account of the running process signs in.
            if (!string.IsNullOrEmpty(dataSource.DatabaseUser) && !string.IsNullOrEmpty(dataSource.DatabasePassword))
            {
                connectionString += $"User Id={dataSource.DatabaseUser};Password={dataSource.DatabasePassword};";
            }
            else
            {
                connectionString += "integrated security=True;";
            }

            DataSet dataSet = new DataSet();

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                var dataAdapter = new SqlDataAdapter
                {
                    SelectCommand = new SqlCommand(dataSource.DatabaseQuery, connection)
                };

                dataAdapter.Fill(dataSet);

                return dataSet.Tables[0];
            }
        }

        private DataTable GetFromExcelFile(DataSource dataSource)
        {
            // ExcelDataReader falls back to code page 1252, which .NET has only once registered.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            using (var stream = File.Open(dataSource.FilePath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = ExcelReaderFactory.CreateReader(stream))
                {
                    DataSet result = reader.AsDataSet(new ExcelDataSetConfiguration()
                    {
                        ConfigureDataTable = _ => new ExcelDataTableConfiguration() { UseHeaderRow = dataSource.FileHasHeaderRow ?? false }
                    });

                    if (result?.Tables.Count > 0)
                    {
                        // If FileTab names a sheet that does not exist, the name indexer returns
                        // null. Without a name, the first sheet is returned.
                        if (!string.IsNullOrEmpty(dataSource.FileTab))
                        {
                            return result.Tables[dataSource.FileTab];
                        }

                        return result.Tables[0];
                    }
                }
            }

            // Reached when the workbook yields no sheets.
            return null;
        }
    }
}
