using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace PelnoVex.Shared.Context
{
    /// <summary>
    /// Registers the SQLite ADO.NET factory and its EF6 provider in code, since .NET reads no
    /// provider section from App.config. EF finds this class in the context's assembly.
    /// </summary>
    public class PelnoVexDbConfiguration : DbConfiguration
    {
        public PelnoVexDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }
}
