/*
 * Checks that the calendar service gives its defaults when no settings file exists, and that
 * values saved through one ICalendarService are read back by a new one.
 */
using System;
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class CalendarServiceTests
    {
        [Fact]
        public void SettingsSavedToIwebcalIniAreReadBackAndAMissingFileGivesTheDefaults()
        {
            using (TempFolder dir = new TempFolder())
            {
                // WINDIR is pointed at the empty temp folder, so the settings file starts absent
                // and is written there.
                Environment.SetEnvironmentVariable("WINDIR", dir.Path);

                ICalendarService defaults = new ICalendarService();
                Assert.Equal(8484u, defaults.Port);
                Assert.True(defaults.EnableSSL);
                Assert.False(defaults.ForceSSL);
                Assert.Equal(64u, defaults.MaxWorkThreads);

                defaults.Port = 9090;
                defaults.EnableSSL = false;
                defaults.ForceSSL = true;
                defaults.FileDirectory = "/srv/webcal";
                defaults.Save();

                ICalendarService read = new ICalendarService();
                Assert.Equal(9090u, read.Port);
                Assert.False(read.EnableSSL);
                Assert.True(read.ForceSSL);
                Assert.Equal("/srv/webcal", read.FileDirectory);
                // SSLPort was never set, so it still reads its default of 8485.
                Assert.Equal(8485u, read.SSLPort);
            }
        }
    }
}
