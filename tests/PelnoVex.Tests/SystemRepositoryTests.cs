/*
 * Exercises the system repository against the SQLite database: channels, data sources with their
 * types, fonts, external templates, router servers, system parameters and image sequences. Each
 * test saves a row with the Added state, often changes it and saves it again as Modified or
 * Deleted, then reads the lists with and without the active filter. Names carry a GUID where a
 * test later finds its row by name among rows other tests leave behind.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System;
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

            // The list read with false includes inactive channels, and the one read with true
            // leaves them out.
            Assert.Contains(repository.GetChannels(false), t => t.ID == channel.ID && t.ServerPort == 5250);
            Assert.DoesNotContain(repository.GetChannels(true), t => t.ID == channel.ID);
        }

        [Fact]
        public void Data_source_is_saved_with_its_type_and_edited_as_loaded()
        {
            // As the data source windows do: the type comes from the filtered list, id and object both set.
            Assert.Equal(new[] { 1, 2, 5 }, repository.GetDataSourceTypes(true, null).Select(t => t.ID).OrderBy(t => t));
            var mySql = repository.GetDataSourceTypes(null, true).Single(t => t.ID == 3);
            var name = "Source " + Guid.NewGuid();
            // Both TypeId and the DataSourceType object are set, as the windows do.
            var dataSource = new DataSource { ObjectState = ObjectState.Added, Name = name, IsActive = true, TypeId = mySql.ID, DataSourceType = mySql, DatabasePort = 3306, DatabaseQuery = "SELECT 1" };
            repository.SaveDataSource(dataSource);

            var loaded = repository.GetDataSources(true).Single(t => t.Name == name);
            // Type 3 is a database type.
            Assert.True(loaded.DataSourceType.IsDatabase);
            var sqlServer = repository.GetDataSourceTypes(null, true).Single(t => t.ID == 4);
            loaded.ObjectState = ObjectState.Modified;
            loaded.TypeId = sqlServer.ID;
            // Both the id and the object move to type 4, and the read below shows the new type
            // stored.
            loaded.DataSourceType = sqlServer;
            repository.SaveDataSource(loaded);

            Assert.Equal(4, repository.GetDataSources(false).Single(t => t.ID == dataSource.ID).DataSourceType.ID);
        }

        [Fact]
        public void Font_is_added_with_its_key_and_deleted()
        {
            // SaveFont returns the saved font, whose ID is used for the checks and the deletion.
            var font = repository.SaveFont(new Font { ObjectState = ObjectState.Added, Name = "Font " + Guid.NewGuid(), HtmlValue = "Arial", IsActive = true });
            Assert.Contains(repository.GetFonts(true), t => t.ID == font.ID && t.HtmlValue == "Arial");

            font.ObjectState = ObjectState.Deleted;
            repository.SaveFont(font);
            Assert.DoesNotContain(repository.GetFonts(false), t => t.ID == font.ID);
        }

        [Fact]
        public void External_template_is_duplicated_under_a_new_id()
        {
            var name = "External " + Guid.NewGuid();
            var template = new TemplateExternal { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), Name = name, FileName = "ext/score", Fields = "home,away", Duration = 5000, IsActive = true };
            repository.SaveExternalTemplate(template);

            var copy = repository.GetExternalTemplates(true).Single(t => t.ID == template.ID);
            // The loaded row is saved again as Added under a new ID, giving a second row with the
            // same fields.
            copy.ObjectState = ObjectState.Added;
            copy.ID = Guid.NewGuid().ToString();
            copy.Name += " duplicate";
            repository.SaveExternalTemplate(copy);

            // Both names start with the original name, so the count finds the original and its
            // copy.
            Assert.Equal(2, repository.GetExternalTemplates(false).Count(t => t.Name.StartsWith(name) && t.Fields == "home,away"));
        }

        [Fact]
        public void Router_server_is_saved_and_read_by_id()
        {
            var server = new ProbelServer { ObjectState = ObjectState.Added, ServerAdress = "127.0.0.1", ServerPort = 8910, ProbelLevel = 1, ProbelMatrix = 2, ProbelMultiplier = 3, IsActive = true };
            repository.SaveProbelServer(server);

            Assert.Equal(3, repository.GetProbelServerById(server.ID).ProbelMultiplier);
            Assert.Contains(repository.GetProbelServers(true), t => t.ID == server.ID);
        }

        [Fact]
        public void System_parameter_is_read_and_written_by_name()
        {
            // As LicensingService writes a parameter: read by name, set the value, save as modified.
            Assert.Equal("0", repository.GetSystemParameter("Module_Leagues").Value);
            var parameter = repository.GetSystemParameter("AppComputerName");
            parameter.Value = "studio";
            parameter.ObjectState = ObjectState.Modified;
            // System parameters are changed by setting the value and saving with the Modified
            // state.
            repository.SaveSystemParameter(parameter);

            Assert.Equal("studio", repository.GetSystemParameter("AppComputerName").Value);
        }

        [Fact]
        public void Image_sequence_is_saved_and_listed_by_activity()
        {
            // The sequence is saved inactive, so only the list read with false contains it.
            var sequence = new ImageSequence { ObjectState = ObjectState.Added, Name = "Sequence " + Guid.NewGuid(), FilePath = "seq/logo", IsActive = false };
            repository.SaveImageSequence(sequence);

            Assert.Contains(repository.GetImageSequences(false), t => t.ID == sequence.ID && t.FilePath == "seq/logo");
            Assert.DoesNotContain(repository.GetImageSequences(true), t => t.ID == sequence.ID);
        }
    }
}
