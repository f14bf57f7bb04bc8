/*
 * Reports computers through HTTPSHelper.SetLANServer, then reads them back through
 * IPCollect.GetComputerList from a running collection service. Each computer name carries a new
 * Guid, so entries left by other runs never match a test's lookups.
 */
using System;
using System.Linq;
using Xunit;

namespace ZalroLor.Tests
{
    /// <summary>
    /// Runs against the stand-in service that tests/run.sh starts (stubs/ipcollect_server.py).
    /// </summary>
    public class IPCollectTests
    {
        /// <summary>
        /// The Guid makes each report's HDKEY differ; the IP and app name are fixed, so the tests
        /// can check them.
        /// </summary>
        private static ClientInfo Computer(string name, string port)
        {
            return new ClientInfo
            {
                HDKEY = Guid.NewGuid().ToString("N"),
                LANIP = "127.0.0.2",
                LANPort = port,
                ComputerName = name,
                AppName = "ZalroLorTests"
            };
        }

        [Fact]
        public void ReportedServersAreListed()
        {
            string a = "PC-" + Guid.NewGuid().ToString("N"), b = "PC-" + Guid.NewGuid().ToString("N");
            Assert.True(HTTPSHelper.SetLANServer(Computer(a, "8080")));
            Assert.True(HTTPSHelper.SetLANServer(Computer(b, "8081")));

            ClientInfo[] list = new IPCollect().GetComputerList();

            // Assert.Single with a predicate also fails if the same name is listed twice.
            ClientInfo first = Assert.Single(list, c => c.ComputerName == a);
            // Listed entries come back with HDKEY "Server", not the key that was sent.
            Assert.Equal("Server", first.HDKEY);
            Assert.Equal("127.0.0.2", first.LANIP);
            Assert.Equal("8080", first.LANPort);
            Assert.Equal("ZalroLorTests", first.AppName);
            Assert.Equal("8081", Assert.Single(list, c => c.ComputerName == b).LANPort);
        }

        [Fact]
        public void RefusedReportFailsAndValueWithEqualsSignIsDropped()
        {
            ClientInfo noKey = Computer("PC-" + Guid.NewGuid().ToString("N"), "8080");
            noKey.HDKEY = null;
            // A report with no HDKEY is refused, and SetLANServer returns false.
            Assert.False(HTTPSHelper.SetLANServer(noKey));

            string name = "PC-" + Guid.NewGuid().ToString("N");
            // A port containing '=' is still accepted; the listing then gives "0" for the port
            // while the IP is kept.
            Assert.True(HTTPSHelper.SetLANServer(Computer(name, "80=81")));
            ClientInfo listed = new IPCollect().GetComputerList().Single(c => c.ComputerName == name);
            Assert.Equal("0", listed.LANPort);
            Assert.Equal("127.0.0.2", listed.LANIP);
        }
    }
}
