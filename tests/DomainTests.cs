/*
 * Tests the domain layer against the registry and a temporary folder per test. Domains are made
 * through the Domains helper or DomainData.SaveHost, then read back through DomainCollection and
 * fresh DomainData objects loaded by name. Each test takes new host names from Domains.NewName,
 * because the registry entries are shared by every run and every test. The assertions cover
 * listing, saving, renaming, deleting the default host, and finding a primary host from an alias.
 */
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class DomainTests
    {
        /// <summary>
        /// Root of the domain entries; the trailing backslash lets an IP address be appended
        /// directly, giving the key whose Official value the tests expect to hold the host name.
        /// </summary>
        const string DomainsKey = @"HKEY_LOCAL_MACHINE\Software\Priveren\IMail\Domains\";

        [Fact]
        public void DomainCollectionListsTheDomainsWithTheirFields()
        {
            using (TempFolder dir = new TempFolder())
            {
                string a = Domains.NewName("A"), b = Domains.NewName("b");
                Domains.Add(dir, a, "127.0.0.11");
                // No IP is given, so Add uses "virtual", which is why IsVirtual is expected to be
                // true for this host below.
                Domains.Add(dir, b);

                DomainCollection all = new DomainCollection();
                DomainData first = all[a];
                Assert.NotNull(first);
                Assert.Equal(a, first.HostName);
                Assert.Equal("127.0.0.11", first.IPAddress);
                // TopDir is read back as Add set it: the test folder joined with the host name.
                Assert.Equal(Path.Combine(dir.Path, a), first.TopDir);
                Assert.NotNull(all[b]);
                Assert.True(all[b].IsVirtual);
                // The IP key made for the first host must not show up as a domain of its own in
                // the collection.
                Assert.DoesNotContain(all.Cast<DomainData>(), d => d.HostName == "127.0.0.11");
                // Loading a name that was never saved gives an object with IsDomainLoaded false,
                // not an exception.
                Assert.False(new DomainData(Domains.NewName("none")).IsDomainLoaded);
            }
        }

        [Fact]
        public void SaveHostAddsChangesRenamesAndDeleteHostRemovesTheDefaultDomain()
        {
            using (TempFolder dir = new TempFolder())
            {
                string a = Domains.NewName("a"), b = Domains.NewName("b");
                DomainData domain = new DomainData();
                domain.HostName = a;
                domain.IPAddress = "127.0.0.21";
                domain.TopDir = Path.Combine(dir.Path, a);
                // SaveHost(true) adds a new host, and the test expects it to create TopDir on disk
                // as well.
                Assert.True(domain.SaveHost(true));
                Assert.True(Directory.Exists(domain.TopDir));
                // Making this host the default lets the rename and the delete below be checked for
                // carrying and then clearing the default.
                IMailSystem.DefaultHost = a;

                domain.MaxUsers = 5;
                domain.PeerList = new[] { "peer-a.test", "peer-b.test" };
                Assert.True(domain.SaveHost(false));
                Assert.Equal(5u, new DomainData(a).MaxUsers);
                domain.PeerList = null;
                Assert.True(domain.SaveHost(false));
                // A null PeerList saved is read back as null, not as an empty array.
                Assert.Null(new DomainData(a).PeerList);

                DomainData renamed = new DomainData(a);
                renamed.HostName = b;
                renamed.IPAddress = "127.0.0.22";
                Assert.True(renamed.SaveHost(false));
                Assert.False(new DomainData(a).IsDomainLoaded);
                Assert.Equal(5u, new DomainData(b).MaxUsers);
                Assert.Equal(b, Registry.GetValue(DomainsKey + "127.0.0.22", "Official", null));
                Assert.Null(Registry.GetValue(DomainsKey + "127.0.0.21", "Official", null));
                Assert.Equal(b, IMailSystem.DefaultHost);
                Assert.True(new DomainData(b).IsDefHost());

                Assert.True(new DomainData(b).DeleteHost());
                Assert.False(new DomainData(b).IsDomainLoaded);
                // Deleting the default host leaves DefaultHost as an empty string.
                Assert.Equal("", IMailSystem.DefaultHost);
            }
        }

        [Fact]
        public void RenamingTheHostAloneMovesTheOfficialNameOfItsIPKey()
        {
            using (TempFolder dir = new TempFolder())
            {
                string a = Domains.NewName("a"), b = Domains.NewName("b");
                DomainData domain = Domains.Add(dir, a, "127.0.0.23");
                domain.HostName = b;
                Assert.True(domain.SaveHost(false));
                Assert.Equal(b, Registry.GetValue(DomainsKey + "127.0.0.23", "Official", null));
                Assert.Equal("127.0.0.23", new DomainData(b).IPAddress);
                domain.IPAddress = "$virtual";
                Assert.True(domain.SaveHost(false));
                // The literal "$virtual" is read back with digits appended, so saving numbers the
                // virtual address.
                Assert.Matches(@"^\$virtual\d+$", new DomainData(b).IPAddress);
            }
        }

        [Fact]
        public void AnAliasLeadsToItsPrimaryHost()
        {
            using (TempFolder dir = new TempFolder())
            {
                string primary = Domains.NewName("p"), alias = Domains.NewName("alias");
                // Aliases are one space-separated string, here "mail.<primary>" and the alias
                // name.
                DomainData domain = Domains.Add(dir, primary, "virtual", "mail." + primary + " " + alias);

                StringBuilder found = new StringBuilder();
                // On a match FindAliasedHost writes the primary host name into the StringBuilder
                // and returns true; an unknown name returns false.
                Assert.True(domain.FindAliasedHost(ref found, alias));
                Assert.Equal(primary, found.ToString());
                Assert.False(domain.FindAliasedHost(ref found, Domains.NewName("other")));

                // Init resolves IMailSystem.HostName to its primary domain, whether that name is
                // an alias or already the primary.
                IMailSystem.HostName = alias;
                Primary lookup = new Primary();
                Assert.True(lookup.Init());
                Assert.Equal(primary, lookup.Name);

                IMailSystem.HostName = primary;
                Assert.True(lookup.Init());
                Assert.Equal(primary, lookup.Name);
            }
        }

        /// <summary>
        /// Exposes the m_strPrimaryDomainName field that Init fills, so the test can read the
        /// result.
        /// </summary>
        class Primary : IMailPrimary
        {
            public string Name { get { return m_strPrimaryDomainName; } }
        }
    }
}
