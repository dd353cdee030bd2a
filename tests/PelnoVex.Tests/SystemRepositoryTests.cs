using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System.Linq;
using Xunit;

namespace PelnoVex.Tests
{
    [Collection("Database"), Trait("Category", "SQLite")]
    public class SystemRepositoryTests
    {
        private readonly SystemRepository repository = new SystemRepository();

        [Fact]
        public void Channel_is_saved_edited_and_listed_by_activity()
        {
            var channel = new ChannelConfig { ObjectState = ObjectState.Added, Name = "Main", IsActive = true, ServerAdress = "127.0.0.1", ServerPort = 5250, ServerChannel = 1 };
            repository.SaveChannel(channel);

            channel.ObjectState = ObjectState.Modified;
            channel.IsActive = false;
            repository.SaveChannel(channel);

            Assert.Contains(repository.GetChannels(false), t => t.ID == channel.ID && t.ServerPort == 5250);
            Assert.DoesNotContain(repository.GetChannels(true), t => t.ID == channel.ID);
        }
    }
}
