/*
 * Round-trip tests for the anti-spam settings: server logging, the master DNS blacklist, a
 * domain's own blacklists and each per-domain filter's options. They also cover the files behind a
 * domain's phrase, word, URL, trusted-address, IP and attachment lists, the move of old registry
 * value names to new ones, and filters that read a primary domain's data. Each test creates a
 * domain in a TempFolder, saves through one object and reads back through a freshly constructed
 * one, sometimes inspecting the registry or the files directly. The master blacklist is not tied
 * to any domain, so its test picks unique zone names and finds entries by zone.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class AntiSpamTests
    {
        /// <summary>
        /// Per-domain values live under this key with the host name appended, which lets the
        /// migration test plant and inspect raw values.
        /// </summary>
        const string DomainsKey = @"HKEY_LOCAL_MACHINE\Software\Priveren\IMail\Domains\";

        /// <summary>
        /// SingleOrDefault returns null when no entry has the zone, which the removal checks rely
        /// on, and throws if two entries share it.
        /// </summary>
        static IMailDNSBlackList Find(IMailDNSBlackListCollection lists, string zone)
        {
            return lists.Cast<IMailDNSBlackList>().SingleOrDefault(b => b.QueryDomain == zone);
        }

        [Fact]
        public void ServerLoggingAndMasterAndDomainBlacklistsAreSavedAndReadBack()
        {
            using (TempFolder dir = new TempFolder())
            {
                // LogDir is set through a static property, so the temp folder stays in effect
                // process-wide after this test.
                IMailSystem.LogDir = dir.Path;
                IMailServerAntiSpam server = new IMailServerAntiSpam();
                server.LogType = 2;
                server.VerboseLogging = true;
                server.Save();
                IMailServerAntiSpam serverRead = new IMailServerAntiSpam();
                Assert.Equal(2, serverRead.LogType);
                Assert.True(serverRead.VerboseLogging);

                // Two distinct generated zones, because the master list is not tied to the temp
                // folder and fixed names could match entries already present and break Find.
                string zone = Domains.NewName("bl"), other = Domains.NewName("bl");
                IMailDNSBlackListCollection master = serverRead.DNSBlackLists;
                foreach (string z in new[] { zone, other })
                {
                    IMailDNSBlackList entry = new IMailDNSBlackList();
                    // IsMaster marks entries for the master list; the domain entry added further
                    // down leaves it unset and reads back false.
                    entry.IsMaster = true;
                    entry.Name = "list " + z;
                    entry.Server = "127.0.0.2";
                    entry.QueryDomain = z;
                    entry.Type = "RHS";
                    entry.TCPFirst = true;
                    entry.Enabled = true;
                    // Add returns true for each new entry, and Save is then expected to return 0.
                    Assert.True(master.Add(entry));
                }
                Assert.Equal(0, master.Save());

                IMailDNSBlackListCollection masterRead = new IMailDNSBlackListCollection();
                IMailDNSBlackList found = Find(masterRead, zone);
                Assert.Equal("list " + zone, found.Name);
                Assert.Equal("127.0.0.2", found.Server);
                Assert.Equal("RHS", found.Type);
                Assert.True(found.TCPFirst && found.Enabled && found.IsMaster);
                // Entries are changed in place and persisted by the collection's Save; the entry
                // itself has no save.
                found.Name = "renamed";
                found.Enabled = false;
                // Remove takes the entry object from the same collection and returns true when it
                // was present.
                Assert.True(masterRead.Remove(Find(masterRead, other)));
                masterRead.Save();
                IMailDNSBlackListCollection changed = new IMailDNSBlackListCollection();
                Assert.Equal("renamed", Find(changed, zone).Name);
                Assert.False(Find(changed, zone).Enabled);
                Assert.Null(Find(changed, other));
                // Calling Load again on a collection that is already loaded must replace its
                // contents rather than append: the count stays the same.
                int count = changed.Count;
                changed.Load();
                Assert.Equal(count, changed.Count);
                // Plants BL.ALL as the raw Type value of the first stored master entry, then loads
                // and saves a fresh collection; the test expects the value to be rewritten as 15.
                string stored = @"HKEY_LOCAL_MACHINE\Software\Priveren\IMail\BlackListStandIn\_master\0";
                Registry.SetValue(stored, "Type", (int)IMailDNSBlackList.BL.ALL);
                new IMailDNSBlackListCollection().Save();
                Assert.Equal(15, Registry.GetValue(stored, "Type", 0));

                string host = Domains.NewName("dbl");
                Domains.Add(dir, host);
                // A domain's own blacklists come from its connection checks and start empty for a
                // new domain, as the count of 1 after one Add shows.
                IMailDNSBlackListCollection domainLists = new IMailConnectionChecks(host).DNSBlackLists;
                IMailDNSBlackList own = new IMailDNSBlackList();
                own.QueryDomain = zone;
                // Only QueryDomain and Reject are set here; every other field keeps its default.
                own.Reject = true;
                domainLists.Add(own);
                domainLists.Save();
                IMailDNSBlackListCollection domainRead = new IMailConnectionChecks(host).DNSBlackLists;
                Assert.Equal(1, domainRead.Count);
                Assert.True(Find(domainRead, zone).Reject);
                Assert.False(Find(domainRead, zone).IsMaster);
                domainRead.Remove(Find(domainRead, zone));
                domainRead.Save();
                // Removing the only entry and saving leaves the domain with no blacklists.
                Assert.Equal(0, new IMailConnectionChecks(host).DNSBlackLists.Count);
            }
        }

        [Fact]
        public void ADomainsFiltersAreSavedAndReadBack()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host = Domains.NewName("filters");
                Domains.Add(dir, host);
                // Every filter below belongs to this one new domain; most are saved and then read
                // through a new instance for the same host.
                IMailDomainAntiSpam domain = new IMailDomainAntiSpam(host);

                IMailContentFilter content = domain.ContentFilter;
                content.Enabled = false;
                content.Save();
                // Read back through the domain object's ContentFilter property after Save.
                Assert.False(domain.ContentFilter.Enabled);

                IMailConnectionChecks checks = domain.ConnectionFilter.ConnectionChecks;
                checks.RejectCount = 3;
                checks.DeleteMessage = true;
                checks.Save();
                IMailConnectionChecks checksRead = domain.ConnectionFilter.ConnectionChecks;
                Assert.Equal(3, checksRead.RejectCount);
                Assert.True(checksRead.DeleteMessage);

                IMailVerificationChecks verify = checksRead.VerificationChecks;
                verify.VerifyHELO = true;
                verify.PerformRevDNS = true;
                verify.Save();
                Assert.True(checksRead.VerificationChecks.VerifyHELO);
                // VerifyMailFrom was never set, so it must stay false: saving some verification
                // flags leaves the others as they were.
                Assert.False(checksRead.VerificationChecks.VerifyMailFrom);
                Assert.True(checksRead.VerificationChecks.PerformRevDNS);

                IMailSPF spf = domain.ConnectionFilter.SPF;
                // Load succeeds for a new domain before any SPF values have been stored.
                Assert.True(spf.Load());
                spf.Enable = true;
                spf.Timeout = 5000;
                // The per-result setters take SPFResult values as indexes and return true for a
                // valid index.
                Assert.True(spf.setAction((int)IMailSPF.SPFResult.FAIL, (int)IMailSPF.SPFAction.DELETE));
                Assert.True(spf.setAction((int)IMailSPF.SPFResult.SOFTFAIL, (int)IMailSPF.SPFAction.MOVE));
                Assert.True(spf.setData((int)IMailSPF.SPFResult.SOFTFAIL, "Junk"));
                Assert.True(spf.setPrefixEnabled((int)IMailSPF.SPFResult.NEUTRAL, true));
                Assert.True(spf.setPrefix((int)IMailSPF.SPFResult.NEUTRAL, "[SPF neutral]"));
                // An index outside the results, such as 99, throws IMailAppException rather than
                // returning false.
                Assert.Throws<IMailAppException>(() => spf.setAction(99, 1));
                Assert.True(spf.Save());
                // The values are checked through a separately constructed IMailSPF after Load, not
                // through the filter's SPF property.
                IMailSPF spfRead = new IMailSPF(host);
                Assert.True(spfRead.Load());
                Assert.True(spfRead.Enable);
                Assert.Equal(5000, spfRead.Timeout);
                Assert.Equal((int)IMailSPF.SPFAction.DELETE, spfRead.getAction((int)IMailSPF.SPFResult.FAIL));
                Assert.Equal((int)IMailSPF.SPFAction.MOVE, spfRead.getAction((int)IMailSPF.SPFResult.SOFTFAIL));
                Assert.Equal("Junk", spfRead.getData((int)IMailSPF.SPFResult.SOFTFAIL));
                Assert.True(spfRead.getPrefixEnabled((int)IMailSPF.SPFResult.NEUTRAL));
                Assert.Equal("[SPF neutral]", spfRead.getPrefix((int)IMailSPF.SPFResult.NEUTRAL));

                IMailPhraseFilter phrase = new IMailPhraseFilter(host);
                phrase.Use = 1;
                phrase.Scan = 3;
                phrase.OnMatchAction = 3;
                phrase.Recipient = "spam-box";
                phrase.Save();
                IMailPhraseFilter phraseRead = new IMailPhraseFilter(host);
                Assert.Equal(1, phraseRead.Use);
                Assert.Equal(3, phraseRead.Scan);
                Assert.Equal("spam-box", phraseRead.Recipient);

                IMailStatisticalFilter stat = new IMailStatisticalFilter(host);
                stat.Use = 1;
                stat.SpamEMailProbability = 75;
                stat.Save();
                Assert.Equal(75, new IMailStatisticalFilter(host).SpamEMailProbability);

                IMailHtmlFeatureFilter html = new IMailHtmlFeatureFilter(host);
                html.Use = 1;
                html.Save();
                // HTML feature settings can be reached through the filter's HtmlFeature property
                // or by constructing IMailHtmlFeature for the host; the test saves through the
                // first and reads through both.
                IMailHtmlFeature features = new IMailHtmlFeatureFilter(host).HtmlFeature;
                features.NumberToFind = 4;
                features.ScriptTag = true;
                features.Save();
                Assert.Equal(4, new IMailHtmlFeatureFilter(host).HtmlFeature.NumberToFind);
                Assert.True(new IMailHtmlFeature(host).ScriptTag);

                IMailUrlDBLFilter url = new IMailUrlDBLFilter(host);
                url.Use = 1;
                url.Scan = 2;
                url.Save();
                Assert.Equal(2, new IMailUrlDBLFilter(host).Scan);

                IMailBMHFilter bmh = new IMailBMHFilter(host);
                bmh.Enable = true;
                bmh.Save();
                Assert.True(new IMailBMHFilter(host).Enable);

                IMailPremiumFilter premium = new IMailPremiumFilter(host);
                // The premium filter reads as enabled on a new domain, so the test turns it off to
                // show that a change is stored.
                Assert.True(premium.Enable);
                premium.Enable = false;
                premium.Save();
                Assert.False(new IMailPremiumFilter(host).Enable);

                IMailWhiteList white = new IMailWhiteList(host);
                white.AntiSpam = false;
                white.CFOnly = false;
                white.Save();
                IMailWhiteList whiteRead = new IMailWhiteList(host);
                Assert.False(whiteRead.AntiSpam);
                Assert.False(whiteRead.CFOnly);
                // AttachmentBlocking was left untouched and still reads true after the other two
                // flags were saved as false.
                Assert.True(whiteRead.AttachmentBlocking);
            }
        }

        [Fact]
        public void OldFilterValuesMoveToTheirNewNames()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host = Domains.NewName("old");
                Domains.Add(dir, host);
                // Plants values under the old names PF_Enabled, SF_Enabled and CF_Only directly in
                // the domain's registry key, including zeros.
                Registry.SetValue(DomainsKey + host, "PF_Enabled", 1);
                Registry.SetValue(DomainsKey + host, "SF_Enabled", 0);
                Registry.SetValue(DomainsKey + host, "CF_Only", 0);

                // Reading through each filter returns the old value through the new property. The
                // checks below expect the old names to be deleted and the values, zeros included,
                // to be written under PF_Use, SF_Use and WL_CFOnly.
                Assert.Equal(1, new IMailPhraseFilter(host).Use);
                Assert.Equal(0, new IMailStatisticalFilter(host).Use);
                Assert.False(new IMailWhiteList(host).CFOnly);
                Assert.Null(Registry.GetValue(DomainsKey + host, "PF_Enabled", null));
                Assert.Null(Registry.GetValue(DomainsKey + host, "SF_Enabled", null));
                Assert.Null(Registry.GetValue(DomainsKey + host, "CF_Only", null));
                Assert.Equal(1, Registry.GetValue(DomainsKey + host, "PF_Use", null));
                Assert.Equal(0, Registry.GetValue(DomainsKey + host, "SF_Use", null));
                Assert.Equal(0, Registry.GetValue(DomainsKey + host, "WL_CFOnly", null));
            }
        }

        [Fact]
        public void ADomainsListsAreSavedToTheirFilesAndReadBack()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host = Domains.NewName("lists");
                // The returned DomainData supplies TopDir, the folder where the phrase file is
                // looked for.
                DomainData domain = Domains.Add(dir, host);

                IMailPhraseCollection phrases = new IMailPhraseCollection(host);
                // Add takes an array, so several phrases go in one call and keep their order on
                // read.
                phrases.Add(new[] { "cheap pills", "free money" });
                phrases.Save();
                IMailStatExcludeCollection words = new IMailStatExcludeCollection(host);
                words.Add(new[] { "invoice" });
                words.Save();
                // Remove matches a new instance by its word. The removal is never saved, so a
                // fresh collection below still reads invoice.
                words.Remove(new IMailStatExclude("invoice"));
                Assert.Equal(0, words.Count);
                IMailUrlDBLCollection urls = new IMailUrlDBLCollection(host);
                urls.Add(new[] { "spam.example.net" });
                urls.Save();
                IMailTrustedAddrCollection trusted = new IMailTrustedAddrCollection(host);
                trusted.Add(new[] { "boss@example.com", "*@partner.example.com" });
                trusted.Save();
                IMailTrustedIPAddrCollection ips = new IMailTrustedIPAddrCollection(host);
                // Address and mask are given as dotted strings; an address with an octet of 300
                // makes Add throw.
                ips.Add(new IMailTrustedIPAddr("192.0.2.0", "255.255.255.0"));
                ips.Save();
                // ThrowsAny accepts any exception type, so the test does not depend on which one
                // is raised.
                Assert.ThrowsAny<System.Exception>(() => ips.Add(new IMailTrustedIPAddr("192.0.2.300", "255.255.255.0")));
                IMailABCollection blocked = new IMailABCollection(host);
                IMailAB exe = new IMailAB();
                exe.Enable = true;
                // Type and Action take the enum values cast to int.
                exe.Type = (int)IMailAB.Types.Filename;
                exe.Action = (int)IMailAB.Actions.Strip;
                exe.Content = "*.exe";
                blocked.Add(exe);
                blocked.Save();

                IMailPhraseCollection phrasesRead = new IMailPhraseCollection(host);
                Assert.Equal(new[] { "cheap pills", "free money" }, phrasesRead.Cast<IMailPhrase>().Select(p => p.Name).ToArray());
                // Phrases are stored in phrase-list.txt in the domain's top folder.
                Assert.True(File.Exists(Path.Combine(domain.TopDir, "phrase-list.txt")));
                Assert.Equal("invoice", new IMailStatExcludeCollection(host)[0].Word);
                Assert.Equal("spam.example.net", new IMailUrlDBLCollection(host)[0].Name);
                Assert.Equal(2, new IMailTrustedAddrCollection(host).Count);
                IMailTrustedIPAddr ip = new IMailTrustedIPAddrCollection(host)[0];
                Assert.Equal("192.0.2.0", ip.Address);
                Assert.Equal("255.255.255.0", ip.Mask);
                IMailAB exeRead = new IMailABCollection(host)[0];
                Assert.Equal("*.exe", exeRead.Content);
                Assert.True(exeRead.Enable);

                // Removing the first phrase and saving leaves one phrase on a fresh read.
                phrasesRead.Remove(phrasesRead[0]);
                phrasesRead.Save();
                Assert.Equal(1, new IMailPhraseCollection(host).Count);
            }
        }

        [Fact]
        public void FiltersThatDeferToThePrimaryDomainReadItsListsAndMessage()
        {
            using (TempFolder dir = new TempFolder())
            {
                string primary = Domains.NewName("primary"), alias = Domains.NewName("alias");
                Domains.Add(dir, primary, "virtual", alias);
                // Other is a separate domain with no filter settings of its own.
                string other = Domains.NewName("other");
                Domains.Add(dir, other);
                // The system host name is set to the second name given with the primary domain;
                // the deferring reads below are expected to reach the primary's data.
                IMailSystem.HostName = alias;

                IMailPhraseCollection primaryPhrases = new IMailPhraseCollection(primary);
                primaryPhrases.Add(new[] { "primary phrase" });
                primaryPhrases.Save();
                IMailPhraseFilter deferring = new IMailPhraseFilter(other);
                // A domain with no phrase-filter setting reads Use as 2, and its PhraseList gives
                // the primary's phrases. After Use is set to 1, in memory only, the list is the
                // domain's own, which is empty.
                Assert.Equal(2, deferring.Use);
                Assert.Equal("primary phrase", deferring.PhraseList[0].Name);
                deferring.Use = 1;
                Assert.Equal(0, deferring.PhraseList.Count);

                IMailABMsg message = new IMailABMsg(primary);
                // A primary with no saved message gives a default text.
                Assert.StartsWith("Due to an email security policy", message.Message);
                message.Message = "Attachment %c removed.";
                Assert.True(message.SaveMessage());
                Assert.Equal("Attachment %c removed.", new IMailABMsg(primary).Message);
                // Other has no message of its own, so it reads the text saved for the primary.
                Assert.Equal("Attachment %c removed.", new IMailABMsg(other).Message);
                IMailABMsg own = new IMailABMsg(other);
                // While other defers, SaveMessage throws IMailAppException instead of writing a
                // text.
                Assert.Throws<IMailAppException>(() => own.SaveMessage());
                // Once Use is set to 2 and saved, other may save its own message.
                own.Use = 2;
                own.Save();
                own.Message = "Own text.";
                // The message is written into the domain's folder: with that folder gone,
                // SaveMessage throws DirectoryNotFoundException, and after it is recreated the
                // save succeeds.
                Directory.Delete(Path.Combine(dir.Path, other), true);
                Assert.Throws<DirectoryNotFoundException>(() => own.SaveMessage());
                Directory.CreateDirectory(Path.Combine(dir.Path, other));
                Assert.True(own.SaveMessage());
                // The read runs on another task with a 5000 ms limit, so a read that blocks fails
                // the test instead of hanging it. A failed assertion inside the task surfaces as
                // an exception from Wait.
                Assert.True(System.Threading.Tasks.Task.Run(() => Assert.Equal("Own text.", new IMailABMsg(other).Message)).Wait(5000));
            }
        }
    }
}
