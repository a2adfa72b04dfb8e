/*
 * Tests for Utility that act on the real registry and file system. Tests that add a domain work
 * inside a TempFolder and delete the host they created before leaving. The copy test removes its
 * scratch key tree itself.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void RestoringABackupBringsTheSettingsBack()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host = Domains.NewName("backup");
                Domains.Add(dir, host);
                IMailSystem.LogDir = "/var/log/before";
                string file = Path.Combine(dir.Path, "registry.bak");
                // The backup captures the added domain and the "before" log folder. Only after
                // that are both changed, so the later checks show that restore brought back each
                // one.
                Assert.Equal(1, Utility.BackupRegistry(file));

                IMailSystem.LogDir = "/var/log/after";
                // The host is deleted after the backup, so IsDomainLoaded at the end proves the
                // restore recreated it.
                new DomainData(host).DeleteHost();
                Assert.Equal(1, Utility.RestoreRegistry(file));
                Assert.Equal("/var/log/before", IMailSystem.LogDir);
                Assert.True(new DomainData(host).IsDomainLoaded);
            }
        }

        [Fact]
        public void AnAddressADomainUsesIsNotOffered()
        {
            using (TempFolder dir = new TempFolder())
            {
                var free = Utility.AvailableIpAddressList();
                Assert.NotEmpty(free);
                // The list's elements are untyped, hence the cast.
                string used = (string)free[0];
                Domains.Add(dir, Domains.NewName("ip"), used);
                Assert.DoesNotContain(used, Utility.AvailableIpAddressList().ToArray());
                // The generated domain name isn't kept, so cleanup reads it from the Official
                // value under the key named by the used address.
                new DomainData(Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Priveren\IMail\Domains\" + used, "Official", "") as string).DeleteHost();
            }
        }

        [Fact]
        public void CopyRegKeyCopiesValuesAndSubkeys()
        {
            const string from = @"Software\Priveren\IMail\CopyTest\From", to = @"Software\Priveren\IMail\CopyTest\To";
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + from, "Name", "value");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + from + @"\Sub", "Count", 3);
            // The paths are relative to the hive, which is passed separately as a name and as a
            // key.
            Utility.CopyRegKey(from, to, "HKEY_LOCAL_MACHINE", Registry.LocalMachine);
            Assert.Equal("value", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + to, "Name", null));
            Assert.Equal(3, Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + to + @"\Sub", "Count", null));
            // Deleting the shared parent key removes both the source and the copy.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Priveren\IMail\CopyTest");
        }

        [Fact]
        public void MasksAddressesAndFoldersAreChecked()
        {
            Assert.True(Utility.IsValidMask("255.255.0.0"));
            // The rejected masks have three octets, an octet over 255, and an empty octet.
            Assert.False(Utility.IsValidMask("255.255.0"));
            Assert.False(Utility.IsValidMask("255.256.0.0"));
            Assert.False(Utility.IsValidMask("255..0.0"));
            Assert.True(Utility.IsValidIPAddress("192.0.2.1"));
            Assert.False(Utility.IsValidIPAddress("not an address"));
            using (TempFolder dir = new TempFolder())
            {
                string nested = Path.Combine(dir.Path, "a", "b");
                // A single call creates both missing levels, a and b.
                Assert.True(Utility.CreateNewDirectory(nested));
                Assert.True(Directory.Exists(nested));
            }
        }
    }
}
