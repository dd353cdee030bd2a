/*
 * Runs the static ProbelService against a RouterServer listening on a free port, with the router
 * servers read from the database. The constructor deactivates every server already saved, so Start
 * connects only to the server a test adds. The tests check that connect messages become
 * crosspoints on the router, including a destination byte that must be doubled and a checksum that
 * wraps. They also check that the service finishes and reports OFF when the router refuses or
 * resets the connection, and that Start with no active servers leaves it off.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using Router.Stub;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace PelnoVex.Tests
{
    /// <summary>
    /// ProbelService against the router stand-in, with the servers read from the database.
    /// </summary>
    [Collection("Database"), Trait("Category", "SQLite")]
    public class ProbelServiceTests
    {
        private readonly SystemRepository repository = new SystemRepository();

        /// <summary>
        /// xUnit runs this constructor before each fact, so every test starts with no active
        /// servers.
        /// </summary>
        public ProbelServiceTests()
        {
            // Start connects to every active server, so only the test's own server is active.
            foreach (var server in repository.GetProbelServers(true))
            {
                server.ObjectState = ObjectState.Modified;
                server.IsActive = false;
                repository.SaveProbelServer(server);
            }
        }

        [Fact]
        public void Connect_messages_reach_the_router_until_stop()
        {
            var router = new RouterServer(0);
            router.Start();
            var server = new ProbelServer { ObjectState = ObjectState.Added, ServerAdress = "127.0.0.1", ServerPort = router.Port, ProbelLevel = 1, ProbelMatrix = 0, ProbelMultiplier = 0, IsActive = true };
            repository.SaveProbelServer(server);

            ProbelService.Start();
            // The status names the SW-P-08 protocol with the address and port of the connected
            // server.
            Assert.Equal($"SW-P-08: 127.0.0.1:{router.Port}", ProbelService.Status);
            // The router keys each crosspoint by matrix, level and destination, here matrix 0 and
            // level 1 from the server row, and stores the source; this call connects destination 3
            // to source 7.
            ProbelService.AddConnectMessage(server, 3, 7);
            // Destination 16 is the DLE byte, which the message must send doubled.
            ProbelService.AddConnectMessage(server, 16, 3);
            // The bytes of this one add up past 255, which the checksum wraps.
            ProbelService.AddConnectMessage(server, 200, 100);

            // Messages reach the router asynchronously, so the test waits up to five seconds for
            // all three.
            Assert.True(SpinWait.SpinUntil(() => router.Crosspoints.Count == 3, 5000));
            Assert.Equal(7, router.Crosspoints[(0, 1, 3)]);
            Assert.Equal(3, router.Crosspoints[(0, 1, 16)]);
            Assert.Equal(100, router.Crosspoints[(0, 1, 200)]);

            ProbelService.Stop();
            Assert.True(SpinWait.SpinUntil(() => ProbelService.IsFinished, 5000));
            Assert.True(SpinWait.SpinUntil(() => router.Connections == 0, 5000), "the connection to the router stays open");
        }

        [Fact]
        public void Service_goes_off_when_its_router_refuses_or_drops_the_connection()
        {
            // Port 0 picks a free port, and stopping the listener right away leaves a port that
            // refuses connections.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = new ProbelServer { ObjectState = ObjectState.Added, ServerAdress = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port, ProbelLevel = 1, IsActive = true };
            listener.Stop();
            repository.SaveProbelServer(server);
            var changes = 0;
            EventHandler changed = (s, e) => changes++;
            ProbelService.StatusChanged += changed;

            ProbelService.Start();
            // The refused connection must raise StatusChanged twice and leave the service
            // finished.
            Assert.True(SpinWait.SpinUntil(() => ProbelService.IsFinished && changes == 2, 5000), "a refused connection leaves the service on");
            Assert.Equal("SW-P-08: OFF", ProbelService.Status);
            ProbelService.StatusChanged -= changed;

            // This time the router accepts and then resets the connection.
            listener = new TcpListener(IPAddress.Loopback, server.ServerPort);
            listener.Start();
            ProbelService.Start();
            Assert.True(SpinWait.SpinUntil(listener.Pending, 5000));
            using (var client = listener.AcceptTcpClient())
            {
                // A linger time of 0 makes disposing the client reset the connection instead of
                // closing it in order.
                client.LingerState = new LingerOption(true, 0);
            }
            listener.Stop();
            // Sending over the reset connection is what makes the service finish.
            ProbelService.AddConnectMessage(server, 3, 7);
            Assert.True(SpinWait.SpinUntil(() => ProbelService.IsFinished, 5000), "a lost connection keeps the service on");
            Assert.False(ProbelService.IsRunning);
        }

        [Fact]
        public void Start_without_active_servers_stays_off()
        {
            // The constructor switched every saved server off, so Start finds none to connect to.
            ProbelService.Start();

            Assert.False(ProbelService.IsRunning);
            Assert.Equal("SW-P-08: OFF", ProbelService.Status);
        }
    }
}
