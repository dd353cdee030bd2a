/*
 * Checks that a database with no activation data reports itself as the free version, with the
 * status text "Free version", and grants none of the rights listed under its modules or protocols.
 */
using PelnoVex.Shared.Services;
using System.Linq;
using Xunit;

namespace PelnoVex.Tests
{
    [Collection("Database"), Trait("Category", "SQLite")]
    public class LicensingServiceTests
    {
        [Fact]
        public void Fresh_database_is_the_free_version_with_every_right_off()
        {
            var service = new LicensingService();

            Assert.False(service.IsActivated());
            Assert.True(service.IsFreeVersion());
            Assert.Equal("Free version", service.ActivationStatus);
            Assert.All(service.Modules.Values.Concat(service.Protocols.Values), t => Assert.False(service.CheckRight(t)));
        }
    }
}
