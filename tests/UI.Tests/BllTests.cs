/*
 * Exercises the business layer against the XML files in the test folder. It covers sign-on and
 * sign-off through the Authentication singleton, right checks on a Session, user upkeep through
 * UserManager and domain saving through ADInfoManager. The user and domain tests re-read Users.xml
 * and AdInfos.xml through the XmlDAL readers, so they check what reached disk and not only what
 * the managers hold in memory. The managers and Authentication are shared singletons, so the tests
 * that use them call Load first and sign every session off before they end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BLL;
using Model;
using Xunit;

namespace UI.Tests
{
    public class BllTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestFolder.Enter runs before each one.
        /// </summary>
        public BllTests()
        {
            TestFolder.Enter();
        }

        [Fact]
        public void SignOn_BuiltInUsersOnFirstRun_WrongPasswordRefused()
        {
            // Load supplies the built-in accounts that this test signs on with.
            UserManager.getInstance().Load();
            Authentication auth = Authentication.getInstance();

            // A refused logon throws a plain Exception and leaves no session behind.
            Assert.Throws<Exception>(() => auth.Logon("admin", "wrong"));
            Assert.Null(auth.getSession());

            // An upper-case name still signs on, and the session reports the lower-case stored
            // name, so the name match ignores case.
            auth.Logon("ADMIN", "readwrite");
            try
            {
                Assert.Equal("admin", auth.getSession().getUser().UserName);
                // The admin account passes ReadWrite both as its domain right (flag true) and as
                // its user right (flag false).
                Assert.True(auth.getSession().IsGERight(Right.ReadWrite, true));
                Assert.True(auth.getSession().IsGERight(Right.ReadWrite, false));
                // A second user signs on; the first one signing off leaves the second current.
                auth.Logon("status", "readonly");
                auth.LogOff("admin");
                Assert.Equal("status", auth.getSession().getUser().UserName);
            }
            finally
            {
                auth.LogOffCurrentUser();
            }
            // Once the remaining user signs off, getSession is null again.
            Assert.Null(auth.getSession());
        }

        [Fact]
        public void Session_ChecksTheDomainOrTheUserRight()
        {
            User oUser = new User();
            oUser.ADRight = Right.ReadWrite;
            oUser.UserRight = Right.None;
            Session oSession = new Session(oUser);

            // Flag true checks ADRight (ReadWrite is at least ReadOnly, so true). Flag false
            // checks UserRight: None is below ReadOnly, so false, but None meets None, so true.
            Assert.True(oSession.IsGERight(Right.ReadOnly, true));
            Assert.False(oSession.IsGERight(Right.ReadOnly, false));
            Assert.True(oSession.IsGERight(Right.None, false));
        }

        [Fact]
        public void Users_AddRightsPasswordDelete_ReachUsersXml()
        {
            UserManager mgr = UserManager.getInstance();
            mgr.Load();
            mgr.Add("carol", "pw1", UserType.user, Right.ReadOnly, Right.None);
            // A name that differs only in case throws BllException, so user names stay unique
            // regardless of case.
            Assert.Throws<BllException>(() => mgr.Add("CAROL", "pw2", UserType.user, Right.None, Right.None));

            User carol = mgr.FindUser("carol");
            carol.ADRight = Right.ReadWrite;
            // Update and ChangePassword each have to write to Users.xml, because FindStored below
            // reads the file, not the manager's list.
            mgr.Update(carol);
            mgr.ChangePassword(carol.UID, "pw9");

            User stored = FindStored("carol");
            Assert.Equal(Right.ReadWrite, stored.ADRight);
            Assert.Equal("pw9", stored.Password);
            Assert.True(stored.UID > 1);
            // UserDAL.Load returns the name, yet the raw file text does not contain it, so the
            // file does not keep the name as plain text.
            Assert.DoesNotContain("carol", File.ReadAllText("Users.xml"));

            // Delete by UID must remove the entry from the file as well.
            mgr.Delete(carol.UID);
            Assert.Null(FindStored("carol"));
        }

        [Fact]
        public void Domains_SavedListIsReadBackFromAdInfosXml()
        {
            ADInfoManager mgr = ADInfoManager.getInstance();
            mgr.Load();
            List<ADInfo> list = new List<ADInfo>();
            ADInfo ad = new ADInfo();
            ad.ID = 1;
            ad.DomainName = "example.com";
            ad.NetbiosDomain = "EXAMPLE";
            ad.IP = "127.0.0.1";
            ad.Port = "389";
            ad.DnType = DnType.UpnPost;
            ad.SearchingDN = "Administrator@example.com";
            ad.SearchingPwd = "Admin123";
            list.Add(ad);

            // MainForm.WriteXml saves its list so; another thread (or tool) can save after it.
            mgr.Flush(list);
            // The second Flush runs on another thread under a five-second Join limit, so a save
            // that blocks behind the first fails the test instead of hanging it.
            System.Threading.Thread other = new System.Threading.Thread(() => mgr.Flush(list));
            other.IsBackground = true;
            other.Start();
            Assert.True(other.Join(5000));

            // Both flushes wrote the same one-entry list, so the file must hold one domain, not
            // two.
            IList<ADInfo> stored = new XmlDAL.ADInfoDAL().Load();
            Assert.Single(stored);
            Assert.Equal("EXAMPLE", stored[0].NetbiosDomain);
            Assert.Equal(DnType.UpnPost, stored[0].DnType);
            // The DAL reads the domain back, but the searching password does not appear in the raw
            // file text.
            Assert.DoesNotContain("Admin123", File.ReadAllText("AdInfos.xml"));
        }

        /// <summary>
        /// Reads Users.xml directly through UserDAL, bypassing UserManager's list. It returns null
        /// when no entry has exactly this name, and the match is case-sensitive.
        /// </summary>
        private static User FindStored(string name)
        {
            foreach (User u in new XmlDAL.UserDAL().Load())
            {
                if (u.UserName == name)
                {
                    return u;
                }
            }
            return null;
        }
    }
}
