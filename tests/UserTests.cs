/*
 * Tests users in a fresh domain: password checks through DomainData and Security, adding, listing,
 * changing and deleting users together with their folders, and the per-user settings that UserData
 * setters write to the user's files (preferences, vacation, forward, signature, info manager
 * replies and last login). Changes are checked on a fresh UserData loaded by host and ID wherever
 * the test reloads.
 */
using System.IO;
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class UserTests
    {
        [Fact]
        public void PasswordsAreCheckedThroughDomainDataAndSecurity()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host = Domains.NewName("auth");
                DomainData domain = Domains.Add(dir, host);
                UserData user = Domains.AddUser(host, "carol", "secret");
                user.WebAccess = true;
                user.SaveUser();

                // DomainData answers a yes or no; wrong passwords and unknown users both give
                // false.
                Assert.True(domain.IsAuthorizedUser("carol", "secret"));
                Assert.False(domain.IsAuthorizedUser("carol", "wrong"));
                Assert.False(domain.IsAuthorizedUser("nobody", "secret"));

                Security security = new Security();
                // The expected 0x40000080 is the passed 0x80 with 0x40000000 also set; a password
                // differing only in case, or an unknown host, gives 0.
                Assert.Equal(0x40000080u, security.IsAuthorizedUser(host, "carol", "secret", 0x80));
                Assert.Equal(0u, security.IsAuthorizedUser(host, "carol", "Secret", 0x80));
                Assert.Equal(0u, security.IsAuthorizedUser(Domains.NewName("none"), "carol", "secret", 0x80));
            }
        }

        [Fact]
        public void UsersAreAddedListedChangedAndDeletedWithTheirFolder()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host = Domains.NewName("users");
                Domains.Add(dir, host);
                UserData bob = Domains.AddUser(host, "bob", "pw1");
                Domains.AddUser(host, "alice", "pw2");
                Assert.True(bob.IsUserLoaded);
                Assert.True(Directory.Exists(bob.UserDir));

                UserCollection users = new UserCollection(host);
                // The collection is indexed by user ID, and the password comes back exactly as
                // saved.
                Assert.Equal(2, users.Count);
                Assert.Equal("User alice", users["alice"].FullName);
                Assert.Equal("pw1", users["bob"].Password);

                bob.FullName = "Robert";
                bob.MaxSize = 1000;
                Assert.True(bob.SaveUser());
                UserData read = new UserData(host, "bob");
                Assert.Equal("Robert", read.FullName);
                Assert.Equal(1000u, read.MaxSize);
                Assert.True(UserData.UserExists(host, "bob"));
                // LoadUser with a host that does not exist returns false.
                Assert.False(new UserData(host, "alice").LoadUser(Domains.NewName("none"), "alice"));
                string prefs = Path.Combine(bob.UserDir, "preferences.config");
                File.Delete(prefs);
                // A directory in place of preferences.config makes SaveUser return false instead
                // of throwing.
                Directory.CreateDirectory(prefs);
                Assert.False(bob.SaveUser());

                string folder = read.UserDir;
                // DeleteUser removes the user's folder and entry, so one user is left.
                Assert.True(read.DeleteUser());
                Assert.False(Directory.Exists(folder));
                Assert.False(UserData.UserExists(host, "bob"));
                Assert.Equal(1, new UserCollection(host).Count);
            }
        }

        [Fact]
        public void AUsersFilesAreWrittenAndReadBack()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host = Domains.NewName("files");
                Domains.Add(dir, host);
                UserData user = Domains.AddUser(host, "dave", "pw");

                user.ShowPreviewMessage = false;
                user.ComposeIn = 3;
                user.SaveUser();
                UserData read = new UserData(host, "dave");
                Assert.False(read.ShowPreviewMessage);
                Assert.Equal(3, read.ComposeIn);
                UserData erin = new UserData(host);
                erin.UserID = "erin";
                erin.ComposeIn = 3;
                // A new user saved with ComposeIn 3 keeps it; saving a second new object with the
                // same ID and no ComposeIn set does not reset it.
                Assert.True(erin.SaveUser());
                Assert.Equal(3, new UserData(host, "erin").ComposeIn);
                UserData again = new UserData(host);
                again.UserID = "erin";
                Assert.True(again.SaveUser());
                Assert.Equal(3, new UserData(host, "erin").ComposeIn);

                read.VacationMessage = "Away until Monday";
                // Setting a vacation message turns vacation on; turning it off keeps the text,
                // which comes back with CRLF appended.
                Assert.True(read.VacationEnabled);
                read.VacationEnabled = false;
                Assert.False(read.VacationEnabled);
                Assert.Equal("Away until Monday\r\n", read.VacationMessage);
                read.VacationEnabled = true;
                Assert.True(read.VacationEnabled);

                read.Forward = "  other@example.com ";
                // Forward is stored trimmed of surrounding spaces.
                Assert.Equal("other@example.com", read.Forward);
                read.Signature = "Dave";
                Assert.Equal("Dave\r\n", read.Signature);

                // Info manager replies are keyed by mailbox, and "INBOX", "inbox" and "main" reach
                // the same one, as do "Work.mbx" and "work".
                read.SetInfoMgr("INBOX", "Thanks for writing");
                read.SetInfoMgrForward("Work.mbx", "copy@example.com");
                Assert.True(read.IsInfoMgr("main"));
                Assert.Equal("Thanks for writing\r\n", read.GetInfoMgr("inbox"));
                Assert.Equal("copy@example.com", read.GetInfoMgrForward("work"));
                File.WriteAllText(Path.Combine(read.UserDir, "main.snt"), "x@example.com");
                // Disabling twice keeps the reply text and removes main.snt; enabling twice
                // restores the state, and a name leading outside the user folder gives an empty
                // string.
                read.EnableInfoMgr("inbox", false);
                read.EnableInfoMgr("inbox", false);
                Assert.False(read.IsInfoMgr("inbox"));
                Assert.Equal("Thanks for writing\r\n", read.GetInfoMgr("inbox"));
                Assert.False(File.Exists(Path.Combine(read.UserDir, "main.snt")));
                read.EnableInfoMgr("inbox", true);
                read.EnableInfoMgr("inbox", true);
                Assert.True(read.IsInfoMgr("inbox"));
                Assert.Equal("Thanks for writing\r\n", read.GetInfoMgr("inbox"));
                Assert.Equal("", read.GetInfoMgr("../../outside"));

                // LastLogin is 0 until SetLastLogInTime runs, then nonzero on a fresh load.
                Assert.Equal(0u, read.LastLogin);
                read.SetLastLogInTime();
                Assert.NotEqual(0u, new UserData(host, "dave").LastLogin);
            }
        }
    }
}
