/*
 * Checks that the rule files of a user, of a domain's inbound and outbound mail and of a mailing
 * list parse, edit and save the same way. EditAndReadBack writes a file, loads it through the
 * given delegate, edits and saves it, then loads it again and compares each rule's ToString with
 * the expected lines.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// As the assertions read it, a line is "&lt;Name&gt;", conditions joined by "!AND!", then
        /// ":" and a destination; "!COPY!" before the destination sets Copy, and NUL sets Delete.
        /// </summary>
        static readonly string[] Lines = { "<Spam>S~cheap pills:NUL", "<Boss>F=boss@example.com!AND!S~urgent:!COPY!Urgent" };

        /// <summary>Loads the rules, adds one, changes one, moves one up, saves and reads them back.</summary>
        static void EditAndReadBack(System.Func<RulesCollection> load, string file)
        {
            // The two lines ahead of the valid ones have no destination, one of them with a colon
            // in its name, and are expected to be dropped, leaving 2 rules.
            File.WriteAllLines(file, new[] { "<Broken>S~no destination", "<Odd:>S~no destination" }.Concat(Lines));
            RulesCollection rules = load();
            Assert.Equal(2, rules.RulesCount);
            Assert.True(rules[0].Delete);
            Assert.True(rules[1].Copy);
            Assert.Equal("Urgent", rules[1].Destination);
            // ElementArray holds 3 entries for the two conditions joined by !AND!.
            Assert.Equal(3, rules[1].ElementArray.Count);

            Rules added = rules[rules.AddRule()];
            RuleElement element = added[added.AddElement()];
            element.To = true;
            element.Contains = true;
            element.SearchText = "plain";
            // Search text beginning with ":" is kept as given, so ToString shows "T~:" and the
            // file path; To with Contains gives the "T~" prefix.
            element.SearchText = ":" + file;
            Assert.Equal("T~:" + file, element.ToString());
            element.SearchText = "lists@example.com";
            added.Destination = "Lists";
            rules[0][0].SearchText = "cheap meds";
            // MoveUp(2) puts the new rule, named "Rule 3" by default, ahead of the Boss rule
            // before saving.
            Assert.True(rules.MoveUp(2));
            Assert.True(rules.SaveRules());

            RulesCollection read = load();
            Assert.Equal(new[] { "<Spam>S~cheap meds:NUL", "<Rule 3>T~lists@example.com:Lists", Lines[1] },
                         read.Cast<Rules>().Select(r => r.ToString()).ToArray());
        }

        [Fact]
        public void UserDomainAndListRulesAreEditedAndReadBack()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host = Domains.NewName("rules");
                DomainData domain = Domains.Add(dir, host);
                UserData user = Domains.AddUser(host, "fay", "pw");
                List list = new List();
                list.HostName = host;
                list.Name = "club";
                list.Save();

                // The four owners keep rules.ima in the user folder, rules.ima and orules.ima in
                // the domain's TopDir, and rules.ima under lists\club for the list.
                EditAndReadBack(() => user.GetRules(), Path.Combine(user.UserDir, "rules.ima"));
                EditAndReadBack(() => domain.GetInboundRules(), Path.Combine(domain.TopDir, "rules.ima"));
                EditAndReadBack(() => domain.GetOutboundRules(), Path.Combine(domain.TopDir, "orules.ima"));
                EditAndReadBack(() => new List(host, "club").GetRules(), Path.Combine(domain.TopDir, "lists", "club", "rules.ima"));
            }
        }
    }
}
