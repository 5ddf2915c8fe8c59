using Xunit;

namespace UI.Tests
{
    /// <summary>
    /// The domain dialogs' check of the searching user, against the Active Directory stand-in
    /// (stubs/ldap/start-slapd.sh, 127.0.0.1:389).
    /// </summary>
    public class DomainCheckTests
    {
        [Fact]
        public void SearchingUser_RightPasswordPasses_WrongPasswordRefused()
        {
            string upn;
            // Add/Edit Domain, UPN form: binds as the UPN, searches the user under the domain.
            Assert.True(Utils.Utils.getUserUPNWithLdapCredentials("127.0.0.1", 389, "alice@example.com", "Alice123",
                "DC=example,DC=com", "alice", out upn));
            Assert.Equal("alice@example.com", upn);

            Assert.False(Utils.Utils.getUserUPNWithLdapCredentials("127.0.0.1", 389, "alice@example.com", "wrong",
                "DC=example,DC=com", "alice", out upn));
        }
    }
}
