/*
 * Round-trip tests for the alias and mailing-list objects. Each test builds a throwaway domain
 * inside a TempFolder and writes objects through their Save methods. It then constructs fresh
 * instances by name, so the values are shown to come back from storage rather than from the
 * objects still in memory. The alias test covers the standard, group and program kinds and
 * deletion through AliasCollection. The list test covers the domain-wide list settings, a list's
 * texts, posters, kill list, digest flags and subscribers, the owner flag on the admin user, and
 * the removal of the list folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class AliasListTests
    {
        [Fact]
        public void StandardGroupAndProgramAliasesAreSavedFoundAndDeleted()
        {
            using (TempFolder dir = new TempFolder())
            {
                // Domains.NewName gives a different name on each call, so this test's aliases
                // don't mix with any other domain's.
                string host = Domains.NewName("alias");
                Domains.Add(dir, host);

                Alias standard = new Alias("sales", host);
                // FromString takes a comma-separated list; the read-back check below expects the
                // addresses joined by commas with the space after each comma gone.
                standard.FromString("ann@example.com, ben@example.com");
                standard.Save();
                // The one-argument constructor leaves HostName unset, so it is assigned before
                // Save.
                Alias group = new Alias("team");
                group.HostName = host;
                group.Group = true;
                group.AddAddress("cat@example.com");
                group.AddAddress("dan@example.com");
                group.Save();
                Alias program = new Alias("robot", host);
                program.Program = true;
                program.CommandLine = "run-robot --quiet";
                program.Save();

                AliasCollection aliases = new AliasCollection(host);
                // All three kinds land in one collection for the host, indexed by alias name.
                Assert.Equal(3, aliases.Count);
                Assert.Equal("ann@example.com,ben@example.com", aliases["sales"].ToString());
                Alias readGroup = new Alias("team", host);
                Assert.True(readGroup.Group);
                // Only the group alias is checked for a backing file at FileName.
                Assert.True(File.Exists(readGroup.FileName));
                // Group addresses come back in the order they were added.
                Assert.Equal(new[] { "cat@example.com", "dan@example.com" }, readGroup.Addresses.Cast<string>());
                Alias readProgram = new Alias("robot", host);
                Assert.True(readProgram.Program);
                Assert.Equal("run-robot --quiet", readProgram.CommandLine);
                // Lookup by name ignores case: the alias was saved as sales.
                Assert.True(Alias.AliasExists(host, "SALES"));

                // The removal is checked only after Save, and on a fresh read of the host.
                aliases.DeleteAt("sales");
                aliases.Save();
                Assert.False(Alias.AliasExists(host, "sales"));
                Assert.Equal(2, new AliasCollection(host).Count);
            }
        }

        [Fact]
        public void AListIsCreatedWithItsTextsAndSubscribersReadBackAndDeleted()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host = Domains.NewName("list");
                Domains.Add(dir, host);
                Domains.AddUser(host, "owner", "pw");

                // A new domain has no lists folder yet.
                ListSettings settings = new ListSettings(host);
                settings.DefaultListAdmin = "owner";
                settings.NoListMessage = "No such list";
                settings.SyntaxMessage = "Use SUBSCRIBE";
                // uint.MaxValue checks that the full unsigned range survives the save and the
                // read.
                settings.DefaultRecipients = uint.MaxValue;
                settings.Save();
                ListSettings readSettings = new ListSettings(host);
                Assert.Equal(uint.MaxValue, readSettings.DefaultRecipients);
                Assert.Equal("owner", readSettings.DefaultListAdmin);
                // Both message texts are expected back with a trailing CRLF added, while
                // DefaultListAdmin comes back exactly as set.
                Assert.Equal("No such list\r\n", readSettings.NoListMessage);
                Assert.Equal("Use SUBSCRIBE\r\n", readSettings.SyntaxMessage);

                List list = new List();
                list.HostName = host;
                list.Name = "news";
                list.Title = "Weekly news";
                list.Admin = "owner";
                list.Header = "Welcome";
                list.Subject = "[news]";
                list.Help = "Send HELP";
                list.SubscribeMsg = "Thanks for joining";
                // Posters and kill list are CRLF-separated address lines and must come back
                // unchanged.
                list.Posters = "ann@example.com\r\nben@example.com";
                list.KillList = "spam@example.com\r\njunk@example.com";
                list.EnableDigest = true;
                list.EnableDigestSeparator = true;
                list.EnableDigestTrailer = true;
                list.MaxSize = 5;
                // Amy is expected at Users[0] even though Zoe was added first, so the test does
                // not rely on insertion order.
                list.AddAddress("zoe@example.com", "Zoe");
                list.AddAddress("amy@example.com", "Amy");
                list.Save();

                Assert.True(List.ListExists(host, "news"));
                ListCollection lists = new ListCollection(host);
                Assert.Equal(1, lists.Count);
                List read = lists["news"];
                Assert.Equal("Weekly news", read.Title);
                Assert.Equal("owner", read.Admin);
                Assert.Equal("Welcome", read.Header);
                Assert.Equal("[news]", read.Subject);
                Assert.Equal("Send HELP", read.Help);
                Assert.Equal("Thanks for joining", read.SubscribeMsg);
                Assert.Equal("ann@example.com\r\nben@example.com", read.Posters);
                Assert.Equal("spam@example.com\r\njunk@example.com", read.KillList);
                Assert.True(read.EnableDigest && read.EnableDigestSeparator && read.EnableDigestTrailer);
                Assert.Equal(5, read.MaxSize);
                // AddressExists ignores the case of the address.
                Assert.True(read.AddressExists("ZOE@example.com"));
                Assert.Equal("Amy", ((List.UserInfo)read.Users[0]).strName);
                // Appends a second zoe line with an unclosed quoted name straight into users.txt,
                // then checks that a freshly loaded list still finds the address.
                File.AppendAllText(Path.Combine(read.ListDirectory, "users.txt"), "zoe@example.com \"Zoe\r\n");
                Assert.True(new List(host, "news").AddressExists("zoe@example.com"));
                // Saving a list whose admin is owner sets ListOwner on that user, and deleting the
                // list clears it again.
                Assert.True(new UserData(host, "owner").ListOwner);

                // The folder path is kept before deletion so that removal of the whole list
                // directory can be checked afterwards.
                string folder = read.ListDirectory;
                lists.DeleteAt("news");
                Assert.False(List.ListExists(host, "news"));
                Assert.False(Directory.Exists(folder));
                Assert.False(new UserData(host, "owner").ListOwner);
            }
        }
    }
}
