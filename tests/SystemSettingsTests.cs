/*
 * Values set on one IMailSys and saved are expected from a second instance built afterwards, so
 * the constructor reads the stored settings. No temp folder is used; the paths are only stored
 * strings and are not created on disk.
 */
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class SystemSettingsTests
    {
        [Fact]
        public void SettingsSavedThroughIMailSysAreReadBackByANewOne()
        {
            IMailSys sys = new IMailSys();
            sys.TopDir = "/srv/mail";
            sys.DefaultHost = "example.com";
            sys.UsersDir = "/srv/mail/users";
            sys.WebDir = "/srv/mail/web";
            sys.MaxDBConnections = 7;
            sys.SkipAntispamOnRelay = true;
            sys.Save();

            IMailSys read = new IMailSys();
            Assert.Equal("/srv/mail", read.TopDir);
            Assert.Equal("example.com", read.DefaultHost);
            Assert.Equal("/srv/mail/users", read.UsersDir);
            Assert.Equal("/srv/mail/web", read.WebDir);
            Assert.Equal(7, read.MaxDBConnections);
            Assert.True(read.SkipAntispamOnRelay);
        }
    }
}
