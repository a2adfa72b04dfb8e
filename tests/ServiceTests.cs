/*
 * Each service's settings are set, saved and then checked on a new instance, so every constructor
 * is expected to read back what Save stored. IMailSystem.TopDir or LogDir and SpoolDir point at
 * the test's folder, where the access and list files live; the file checks show that a list
 * emptied and saved loses its file. Further tests cover per-domain LDAP requests, the antispam
 * configuration.xml with its error codes, log file listing, and reading and deleting queued
 * messages.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void SmtpSettingsAndListsAreSavedAndReadBack()
        {
            using (TempFolder dir = new TempFolder())
            {
                IMailSystem.TopDir = dir.Path;
                SMTPService smtp = new SMTPService();
                smtp.Port = 2525;
                smtp.EnableTLS = true;
                smtp.HelloMsg = "Welcome";
                smtp.Relay = SMTPService.RELAYTYPE.Addresses;
                // The kill and accept lists are single CRLF-joined strings that must round-trip
                // exactly.
                smtp.KillList = "spam@example.com\r\njunk@example.com";
                smtp.AcceptList = "partner.example.com\r\nfriend.example.com";
                // Entries are added as IP, mask and comment, then found again by IP string to set
                // Expires.
                smtp.ControlAccessClass.Add("192.0.2.10", "255.255.255.0", "office");
                DateTime expires = new DateTime(2030, 5, 1, 12, 0, 0);
                smtp.ControlAccessClass["192.0.2.10"].Expires = expires;
                smtp.WhiteListClass.Add("198.51.100.7", "", "partner");
                smtp.RelayAddressesClass.Add("203.0.113.5", "", "relay");
                smtp.Save();

                SMTPService read = new SMTPService();
                Assert.Equal(2525, read.Port);
                Assert.True(read.EnableTLS);
                Assert.Equal("Welcome", read.HelloMsg);
                Assert.Equal(SMTPService.RELAYTYPE.Addresses, read.Relay);
                Assert.Equal("spam@example.com\r\njunk@example.com", read.KillList);
                Assert.Equal("partner.example.com\r\nfriend.example.com", read.AcceptList);
                IPAccessFile.IPRecord office = read.ControlAccessClass["192.0.2.10"];
                Assert.Equal("255.255.255.0", office.Mask.ToString());
                // The comment may come back padded, so only its trimmed text is compared.
                Assert.Equal("office", office.strComment.Trim());
                Assert.Equal(expires, office.Expires);
                Assert.Equal("255.255.255.255", read.WhiteListClass["198.51.100.7"].Mask.ToString());
                Assert.Equal(1, read.RelayAddressesClass.Count);

                // Entries can be removed by IP string or by record; after both removals and a
                // save, smtpd32.loc and smtpd32.acc are gone while accept.txt remains.
                read.RelayAddressesClass.Remove("203.0.113.5");
                read.ControlAccessClass.Remove(office);
                read.Save();
                Assert.False(File.Exists(Path.Combine(dir.Path, "smtpd32.loc")));
                Assert.False(File.Exists(Path.Combine(dir.Path, "smtpd32.acc")));
                Assert.True(File.Exists(Path.Combine(dir.Path, "accept.txt")));
                Assert.Equal(0, new SMTPService().RelayAddressesClass.Count);
                // A Port value stored as a registry string makes the constructor throw
                // InvalidCastException, so reading depends on the value's registry type.
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\system\currentcontrolset\services\smtpd32\parameters", "Port", "2525");
                Assert.Throws<InvalidCastException>(() => new SMTPService());
            }
        }

        [Fact]
        public void PopImapQueueLdapAndSyslogSettingsAreSavedAndReadBack()
        {
            using (TempFolder dir = new TempFolder())
            {
                IMailSystem.TopDir = dir.Path;
                POPService pop = new POPService();
                pop.SSLPort = 1995;
                pop.HelloMessage = "POP ready";
                pop.ControlAccessClass.UseOldformat = true;
                pop.ControlAccessClass.Add("192.0.2.20", "", "desk");
                pop.Save();
                POPService popRead = new POPService();
                Assert.Equal(1995, popRead.SSLPort);
                Assert.Equal("POP ready", popRead.HelloMessage);
                // With UseOldformat set, the entry is still read back and found at index 0.
                Assert.Equal("192.0.2.20", popRead.ControlAccessClass[0].IP.ToString());

                IMAPService imap = new IMAPService();
                imap.LoginDisabled = true;
                imap.LogLevel = IMAPService.LOGTYPE.APP;
                imap.Save();
                IMAPService imapRead = new IMAPService();
                Assert.True(imapRead.LoginDisabled);
                Assert.Equal(IMAPService.LOGTYPE.APP, imapRead.LogLevel);

                QueueMgrService queue = new QueueMgrService();
                queue.DeliveryThreads = 12;
                queue.GatewayHost = "gateway.example.com";
                queue.EnableGateway = true;
                // Save then asks the service manager, which Mono does not have.
                Assert.Throws<NotImplementedException>(() => queue.Save());
                // The values read back although Save threw, so they were written before the
                // failing step.
                QueueMgrService queueRead = new QueueMgrService();
                Assert.Equal(12, queueRead.DeliveryThreads);
                Assert.Equal("gateway.example.com", queueRead.GatewayHost);
                Assert.True(queueRead.EnableGateway);

                LDAPService ldap = new LDAPService();
                ldap.Directory = "/opt/ldap";
                ldap.Port = 1389;
                ldap.Save();
                LDAPService ldapRead = new LDAPService();
                Assert.Equal("/opt/ldap", ldapRead.Directory);
                Assert.Equal(1389, ldapRead.Port);

                SyslogService syslog = new SyslogService();
                syslog.ControlAccessClass.Add("192.0.2.30", "", "logger");
                syslog.Save();
                Assert.Equal(1, new SyslogService().ControlAccessClass.Count);
                SyslogService emptied = new SyslogService();
                emptied.ControlAccessClass.Remove("192.0.2.30");
                emptied.Save();
                // Removing the only syslog entry and saving deletes syslogd.acc.
                Assert.False(File.Exists(Path.Combine(dir.Path, "syslogd.acc")));
            }
        }

        [Fact]
        public void LdapInitAndSyncAskOnceForEachDomain()
        {
            using (TempFolder dir = new TempFolder())
            {
                string a = Domains.NewName("ldap"), b = Domains.NewName("ldap");
                Domains.Add(dir, a);
                Domains.Add(dir, b);
                // The recorded requests are shared, so they are cleared first; Assert.Single then
                // requires each Init and Sync request to appear exactly once per domain.
                NativeStubs.IMailAPI_Helper.LdapRequests.Clear();
                LDAPService ldap = new LDAPService();
                ldap.InitLDAP();
                ldap.SyncLDAP();
                foreach (string request in new[] { "Init:" + a, "Init:" + b, "Sync:" + a, "Sync:" + b })
                    Assert.Single(NativeStubs.IMailAPI_Helper.LdapRequests, request);
            }
        }

        [Fact]
        public void AntispamEngineSettingsAreLoadedSavedAndReadBack()
        {
            using (TempFolder dir = new TempFolder())
            {
                // An empty TopDir fails with code 5, and a folder without configuration.xml fails
                // with code 15.
                IMailSystem.TopDir = "";
                AssertError(5, () => new AntispamService());
                IMailSystem.TopDir = dir.Path;
                AssertError(15, () => new AntispamService());
                // The test expects EnableLogging true and EnableVerboseLogging false from these
                // attributes, and proxyNameAndPort split at the colon into ProxyName and ProxyPort
                // 8080.
                File.WriteAllText(Path.Combine(dir.Path, "configuration.xml"),
                    "<Configuration ConfigVer=\"9.21\"><StarEngine bLogError=\"true\" bLogWarning=\"true\" bLogInformation=\"false\" ID=\"mail\">" +
                    "<UpdateEngine proxyNameAndPort=\"proxy.example.com:8080\" intervalFullDays=\"2\" /></StarEngine></Configuration>");

                AntispamService engine = new AntispamService();
                Assert.Equal("proxy.example.com", engine.ProxyName);
                Assert.Equal(8080, engine.ProxyPort);
                Assert.True(engine.EnableLogging);
                Assert.False(engine.EnableVerboseLogging);
                // Setting the combined value is read back split into name and port 3128, while
                // IntervalFullDays keeps the 2 from the original file.
                engine.ProxyNamePort = "cache.example.com:3128";
                engine.EnableVerboseLogging = true;
                engine.ID = "relay";
                engine.Save();

                AntispamService read = new AntispamService();
                Assert.Equal("cache.example.com", read.ProxyName);
                Assert.Equal(3128, read.ProxyPort);
                Assert.Equal("cache.example.com:3128", read.ProxyNamePort);
                Assert.True(read.EnableVerboseLogging);
                Assert.Equal("relay", read.ID);
                Assert.Equal(2, read.IntervalFullDays);
                File.Delete(Path.Combine(dir.Path, "configuration.xml"));
                // Saving with configuration.xml deleted fails with code 15.
                AssertError(15, () => read.Save());

                // A proxy value with no port fails loading with code 15.
                File.WriteAllText(Path.Combine(dir.Path, "configuration.xml"), "<Configuration><StarEngine><UpdateEngine proxyNameAndPort=\"no-port\" /></StarEngine></Configuration>");
                AssertError(15, () => new AntispamService());
            }
        }

        /// <summary>
        /// Code 15 must give the Error text "err0x000f" and code 5 "err0x0005": "err0x" plus four
        /// lowercase hex digits.
        /// </summary>
        static void AssertError(int code, Action action)
        {
            IMailAppException error = Assert.Throws<IMailAppException>(action);
            Assert.Equal("err0x" + code.ToString("x4"), error.Error);
        }

        [Fact]
        public void LogsAndQueuedMessagesAreListedReadAndDeleted()
        {
            using (TempFolder dir = new TempFolder())
            {
                IMailSystem.LogDir = dir.Path;
                File.WriteAllText(Path.Combine(dir.Path, "b.txt"), "log b");
                File.WriteAllText(Path.Combine(dir.Path, "a.log"), "log a");
                File.WriteAllText(Path.Combine(dir.Path, "c.dat"), "not a log");
                LogFileCollection logs = new LogFileCollection();
                // Only .log and .txt files are listed, in the order a.log then b.txt; c.dat is
                // skipped.
                Assert.Equal(new[] { "a.log", "b.txt" }, logs.FileCollection.Cast<FileInfo>().Select(f => f.Name).ToArray());
                // Remove deletes the file on disk, so a new collection then counts 1.
                logs.Remove(Path.Combine(dir.Path, "a.log"));
                Assert.False(File.Exists(Path.Combine(dir.Path, "a.log")));
                Assert.Equal(1, new LogFileCollection().FileCollection.Count);

                IMailSystem.SpoolDir = dir.Path;
                string queue = Path.Combine(dir.Path, "Q1234.SMD"), body = Path.Combine(dir.Path, "D1234.SMD");
                File.WriteAllText(body, "Subject: hi\r\n\r\nbody");
                // The queue file is tagged lines; the test expects the Q line to give BodyPath,
                // the angle brackets around the S line's address to be stripped for Sender, and T3
                // to give Tries 3.
                File.WriteAllLines(queue, new[] { "Q" + body, "S<ann@example.com>", "Hexample.com", "Rbob@example.com", "T3" });
                SpoolFileCollection spool = new SpoolFileCollection();
                Assert.Equal(1, spool.TotalSpoolFiles);
                SpoolFile queued = spool.GetSpoolFile(queue);
                Assert.Equal("ann@example.com", queued.Sender);
                Assert.Equal(body, queued.BodyPath);
                Assert.Equal(3, queued.Tries);

                // Deleting a queue entry removes both the queue file and the body file it points
                // to.
                new SpoolFileCollection().Delete(queue);
                Assert.False(File.Exists(queue));
                Assert.False(File.Exists(body));
            }
        }
    }
}
