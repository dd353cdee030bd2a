using CasparCG.Stub;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Services;
using System.IO;
using Xunit;

namespace PelnoVex.Tests
{
    /// <summary>
    /// CasparService against the CasparCG stand-in, one stand-in a test on a free port.
    /// </summary>
    public class CasparServiceTests
    {
        // Template data as the Manager's XmlHelper builds it, with the quotes escaped for AMCP.
        private const string Data = "<templateData><componentData id=\\\"f0\\\"><data id=\\\"text\\\" value=\\\"Goal\\\" /></componentData></templateData>";

        /// <summary>
        /// Port 0 lets the system pick a free port, and the port actually in use is read back from
        /// server.Port.
        /// </summary>
        private readonly AmcpServer server = new AmcpServer(0);
        private readonly CasparService casparService = new CasparService();
        private readonly ChannelConfig channel;

        public CasparServiceTests()
        {
            // CreateDirectory does nothing when the folder already exists, so every test's
            // constructor can call it.
            Directory.CreateDirectory(LogHelper.LogsDirectory);
            server.Start();
            // ServerChannel 1 is why every expected layer key below begins with "1-".
            channel = new ChannelConfig { Name = "Main", ServerAdress = "127.0.0.1", ServerPort = server.Port, ServerChannel = 1 };
        }

        [Fact]
        public void Template_plays_on_the_channel_layer_with_its_data()
        {
            casparService.PlayTemplate(channel, 20, new Template { FileName = "headline" }, Data);

            Assert.Equal("headline", server.Layers["1-20"].Template);
            Assert.Equal(Data.Replace("\\\"", "\""), server.Layers["1-20"].Data);
        }

        [Fact]
        public void External_template_plays_by_its_file_name()
        {
            // A file name with a folder in it is expected to reach the server unchanged, and empty
            // data is accepted.
            casparService.PlayTemplate(channel, 30, new TemplateExternal { FileName = "external/clock" }, "");

            Assert.Equal("external/clock", server.Layers["1-30"].Template);
        }

        [Fact]
        public void Update_replaces_the_data_of_the_playing_template()
        {
            casparService.PlayTemplate(channel, 20, new Template { FileName = "headline" }, "");
            // The update replaces the empty data that the play sent, and the template name from
            // the play stays.
            casparService.UpdateTemplate(channel, 20, Data);

            Assert.Equal("headline", server.Layers["1-20"].Template);
            Assert.Equal(Data.Replace("\\\"", "\""), server.Layers["1-20"].Data);
        }

        [Fact]
        public void Update_and_stop_on_an_empty_layer_read_the_error_reply_and_return()
        {
            // The stand-in answers "404 CG ERROR" in one line; SendCommand must not wait for more.
            casparService.UpdateTemplate(channel, 20, Data);
            casparService.StopTemplate(channel, 20);

            // An empty table shows that neither error reply left a layer behind.
            Assert.Empty(server.Layers);
        }

        [Fact]
        public void Stop_ends_the_template_on_the_layer()
        {
            casparService.PlayTemplate(channel, 20, new Template { FileName = "headline" }, Data);
            casparService.StopTemplate(channel, 20);

            Assert.False(server.Layers.ContainsKey("1-20"));
        }

        [Fact]
        public void Clear_layer_leaves_the_other_layers()
        {
            casparService.PlayTemplate(channel, 20, new Template { FileName = "headline" }, Data);
            casparService.PlayTemplate(channel, 21, new Template { FileName = "crawl" }, Data);
            casparService.ClearLayer(channel, 20);

            // This compares the whole key list, so layer 21 must be the only layer left.
            Assert.Equal(new[] { "1-21" }, server.Layers.Keys);
        }

        [Fact]
        public void Clear_channel_removes_every_layer()
        {
            casparService.PlayTemplate(channel, 20, new Template { FileName = "headline" }, Data);
            casparService.PlayTemplate(channel, 21, new Template { FileName = "crawl" }, Data);
            // No layer is given, so every layer on channel 1 is expected to go.
            casparService.ClearChannel(channel);

            Assert.Empty(server.Layers);
        }
    }
}
