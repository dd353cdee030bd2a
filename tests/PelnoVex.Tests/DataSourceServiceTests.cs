/*
 * Exercises DataSourceService.GetData for each source kind picked by TypeId: 1 for text, 2 for
 * CSV, 5 for Excel, 3 for MySQL, plus an id that matches none. Each test writes its input to a
 * GUID-named file in the temp folder, or seeds a MySQL table, then builds a DataSource. It checks
 * the column names and the first column's values in the returned DataTable. The MySQL test runs
 * only under MySqlFact and reads its connection details from the same environment variables the CI
 * script sets.
 */
using MiniExcelLibs;
using MySql.Data.MySqlClient;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace PelnoVex.Tests
{
    /// <summary>
    /// Runs where PELNOVEX_MYSQL_PORT is set (.ci/run always sets it) and always under CI, so a
    /// missing server fails there instead of passing unseen.
    /// </summary>
    public sealed class MySqlFactAttribute : FactAttribute
    {
        public MySqlFactAttribute()
        {
            // Skip is set only when both variables are missing, so with CI set and no port the
            // test still runs and tries the 3306 fallback.
            if (Environment.GetEnvironmentVariable("PELNOVEX_MYSQL_PORT") == null && Environment.GetEnvironmentVariable("CI") == null)
            {
                Skip = "PELNOVEX_MYSQL_PORT is not set: start MariaDB as the README says.";
            }
        }
    }

    public class DataSourceServiceTests
    {
        private readonly DataSourceService service = new DataSourceService();

        /// <summary>
        /// The GUID name keeps files from parallel or repeated runs apart; WriteAllLines ends every
        /// line, including the last, with a line break.
        /// </summary>
        private static string WriteFile(string extension, params string[] lines)
        {
            var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.{extension}");
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Values of one column in row order, as strings, so numeric and database cells compare
        /// with plain string arrays.
        /// </summary>
        private static string[] Column(DataTable table, int index) => table.Rows.Cast<DataRow>().Select(t => Convert.ToString(t[index])).ToArray();

        /// <summary>
        /// The " " line holds only whitespace and is expected to be dropped. With a header, "Name"
        /// names the column; without one, the column is Column1 and "Name" becomes the first row.
        /// </summary>
        [Theory]
        [InlineData(true, "Name", new[] { "Alpha", "Beta" })]
        [InlineData(false, "Column1", new[] { "Name", "Alpha", "Beta" })]
        public void Text_file_gives_one_column_of_lines_skipping_blank_ones(bool hasHeader, string column, string[] rows)
        {
            var table = service.GetData(new DataSource { TypeId = 1, FileHasHeaderRow = hasHeader, FilePath = WriteFile("txt", "Name", "Alpha", " ", "Beta") });

            Assert.Equal(column, table.Columns.Cast<DataColumn>().Single().ColumnName);
            Assert.Equal(rows, Column(table, 0));
        }

        /// <summary>
        /// A null delimiter is expected to split on commas. In the third case the setting "; " must
        /// still split lines joined by ";" alone. The empty line between the rows must be skipped
        /// in every case.
        /// </summary>
        [Theory]
        [InlineData(true, null, ",", "Club", new[] { "Alpha", "Beta" })]
        [InlineData(false, null, ",", "Column1", new[] { "Club", "Alpha", "Beta" })]
        [InlineData(true, "; ", ";", "Club", new[] { "Alpha", "Beta" })]
        public void Csv_file_splits_on_the_delimiter_with_or_without_header(bool hasHeader, string delimiter, string separator, string firstColumn, string[] clubs)
        {
            var path = WriteFile("csv", string.Join(separator, "Club", "Points"), string.Join(separator, "Alpha", "3"), "", string.Join(separator, "Beta", "1"));

            var table = service.GetData(new DataSource { TypeId = 2, FileHasHeaderRow = hasHeader, FileFieldDelimiter = delimiter, FilePath = path });

            Assert.Equal(firstColumn, table.Columns[0].ColumnName);
            Assert.Equal(2, table.Columns.Count);
            Assert.Equal(clubs, Column(table, 0));
        }

        [Fact]
        public void Csv_file_without_header_rejects_a_line_longer_than_the_first()
        {
            // With no header, the first line fixes two columns; the second line has three fields.
            var path = WriteFile("csv", "Alpha,3", "Beta,1,extra");

            Assert.Throws<ArgumentException>(() => service.GetData(new DataSource { TypeId = 2, FileHasHeaderRow = false, FilePath = path }));
        }

        [Fact]
        public void Excel_file_reads_the_named_sheet_or_the_first_and_gives_null_for_a_missing_sheet()
        {
            var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.xlsx");
            // Each dictionary key becomes one sheet, written in order, so Fixtures is the first
            // sheet.
            MiniExcel.SaveAs(path, new Dictionary<string, object>
            {
                ["Fixtures"] = new[] { new { Home = "Alpha", Away = "Beta" } },
                ["Clubs"] = new[] { new { Club = "Alpha", Points = 3 }, new { Club = "Beta", Points = 1 } }
            });

            var clubs = service.GetData(new DataSource { TypeId = 5, FilePath = path, FileTab = "Clubs", FileHasHeaderRow = true });
            // No tab and no header flag: the first sheet is read with its header line as data, so
            // column 0 is "Home", "Alpha".
            var first = service.GetData(new DataSource { TypeId = 5, FilePath = path });

            Assert.Equal(new[] { "Club", "Points" }, clubs.Columns.Cast<DataColumn>().Select(t => t.ColumnName));
            Assert.Equal(new[] { "Alpha", "Beta" }, Column(clubs, 0));
            Assert.Equal(new[] { "Home", "Alpha" }, Column(first, 0));
            Assert.Null(service.GetData(new DataSource { TypeId = 5, FilePath = path, FileTab = "Standings" }));
        }

        [Fact]
        public void Unknown_type_gives_null()
        {
            // 9 matches no source type, and the expected result is null rather than an exception.
            Assert.Null(service.GetData(new DataSource { TypeId = 9 }));
        }

        [MySqlFact]
        public void MySql_query_returns_its_rows()
        {
            var dataSource = new DataSource
            {
                TypeId = 3,
                DatabaseServer = "127.0.0.1",
                DatabasePort = int.Parse(Environment.GetEnvironmentVariable("PELNOVEX_MYSQL_PORT") ?? "3306"),
                DatabaseName = Environment.GetEnvironmentVariable("PELNOVEX_MYSQL_DATABASE"),
                DatabaseUser = Environment.GetEnvironmentVariable("PELNOVEX_MYSQL_USER"),
                DatabasePassword = Environment.GetEnvironmentVariable("PELNOVEX_MYSQL_PASSWORD"),
                DatabaseQuery = "SELECT club_name, points FROM standing ORDER BY points DESC"
            };
            // The test connects on its own to reset the table, so the query runs against exactly
            // two known rows.
            using (var connection = new MySqlConnection($"server=127.0.0.1;port={dataSource.DatabasePort};database={dataSource.DatabaseName};userid={dataSource.DatabaseUser};password={dataSource.DatabasePassword}"))
            {
                connection.Open();
                // Beta is inserted before Alpha, so the expected order Alpha, Beta can only come
                // from ORDER BY points DESC.
                new MySqlCommand("CREATE TABLE IF NOT EXISTS standing (club_name VARCHAR(50), points INT); DELETE FROM standing; "
                    + "INSERT INTO standing VALUES ('Beta', 1), ('Alpha', 3);", connection).ExecuteNonQuery();
            }

            var table = service.GetData(dataSource);

            Assert.Equal(new[] { "Alpha", "Beta" }, Column(table, 0));
            // Convert.ToInt32 accepts whatever numeric type the provider returns for INT.
            Assert.Equal(3, Convert.ToInt32(table.Rows[0]["points"]));
        }
    }
}
