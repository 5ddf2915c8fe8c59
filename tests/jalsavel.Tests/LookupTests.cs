/*
 * Checks how SSO client replies are read. An SSOClientResponse with two users yields two users,
 * each with its own group, and a version reply tagged "-000G-" stores version and build on the
 * connection. The connection receives that reply as a Commands built by MonitorTests.From.
 */
using System.Collections.Generic;
using jalsavel;
using structs_namespace;
using Xunit;

namespace jalsavel.Tests
{
    // Issue 4: the SSO client's replies (its lookup through the monitor thread: JobTests.RefreshAsksBeforeExpiryAndRemovesExpired).
    public class LookupTests
    {
        static readonly JALSAVEL agent = new JALSAVEL();

        [Fact]
        public void ReplyWithTwoUsersKeepsTheFirstUsersLastField()
        {
            // Each "N=" starts a new user, so g1 stays with a and g2 with b.
            SSOClientResponse r = new SSOClientResponse("async-0000-000A-10.0.0.5-00-0 N=1 IP=10.0.0.5 user=\"a\" domain=D group=\"g1\" N=2 IP=10.0.0.5 user=\"b\" domain=D group=\"g2\"");
            ServerInfo si = r.getServerInfo();
            Assert.Equal(2, si.users.Count);
            Assert.Equal(new List<string> { "g1" }, si.users[0].groups);
            Assert.Equal(new List<string> { "g2" }, si.users[1].groups);
        }

        [Fact]
        public void VersionReplyKeepsVersionAndBuildForTheStatusWindow()
        {
            var conn = new JALSAVEL.SSOClientConnection(agent, "127.0.0.1", JALSAVEL.SSO_CLIENT_PORT);
            // The reply arrives as if received from the connection's own IP and port.
            conn.processReceivedResponse(MonitorTests.From(conn, "async-0000-000G-127.0.0.1-00-0 N=1 IP=127.0.0.1 product=\"SSO Client\" version=1.2.3 build=45 OS=\"Unix\"\r\n"));
            // the tool's StatusForm.parseIPVersion reads "<ip> Version:<version>(build <build>)"
            Assert.Equal("1.2.3 (build 45)", conn.clientVersion);
        }
    }
}
