using PelnoVex.Shared.Services;
using System.IO;
using Xunit;

namespace PelnoVex.Tests
{
    /// <summary>
    /// A fresh cc.db in the test folder, created as the program creates it on start. The tests
    /// that use it run one after another.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            Directory.CreateDirectory("Logs");
            if (File.Exists("cc.db"))
            {
                File.Delete("cc.db");
            }

            var databaseService = new DatabaseService();
            databaseService.UpdateSchema();
            databaseService.UpdateData();
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
