using PelnoVex.Shared.Context;
using System;
using System.IO;

namespace PelnoVex.Shared.Services
{
    public class DatabaseService
    {
        public void UpdateData()
        {
            // INSERT OR IGNORE with a fixed id 4 makes this safe to rerun; an existing row with id
            // 4 is left unchanged.
            string queryString = "INSERT OR IGNORE INTO field_type(id, field_type_name, is_active) VALUES(4, 'Image sequence', 1)";

            using (var context = new PelnoVexContext())
            {
                context.Database.ExecuteSqlCommand(queryString);
            }
        }

        public void UpdateSchema()
        {
            // IF NOT EXISTS lets this run on every start; an existing table keeps its columns even
            // if they differ. schema.sql, copied beside the program, creates the other tables and
            // their fixed rows the same way.
            string queryString = "CREATE TABLE IF NOT EXISTS image_sequence (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, image_sequence_name TEXT NOT NULL, file_path TEXT NOT NULL, is_active INTEGER NOT NULL)";

            using (var context = new PelnoVexContext())
            {
                context.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
                context.Database.ExecuteSqlCommand(queryString);
            }
        }

    }
}
