/*
 * Tests one user's mailboxes and messages. NewUserMailboxes makes a fresh domain and user and
 * opens that user's MailboxCollection, which starts with only "main". The tests add, rename, move
 * and delete mailboxes, and call Reload before checking counts or names so that the collection
 * reads the folder again. They then add, read, flag, move and delete messages through Mailbox and
 * MbxUtility, and run MbxSearch over a mailbox file, which writes the matching UIDLs to a results
 * file.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace IMailAPI_NET.Tests
{
    public class MailboxTests
    {
        /// <summary>
        /// Both messages are ASCII with CRLF line ends, so their string lengths equal their byte
        /// sizes in the Size and TotalSize assertions.
        /// </summary>
        const string First = "From: alice@example.com\r\nTo: erin@example.com\r\nSubject: Lunch\r\n\r\nNoon at the usual place?\r\n";
        const string Second = "From: bob@example.com\r\nTo: erin@example.com\r\nSubject: Report\r\n\r\nThe quarterly report is attached, with all the figures for the year so far.\r\n";

        /// <summary>
        /// Returns the host through out so that tests can build paths under it.
        /// </summary>
        static MailboxCollection NewUserMailboxes(TempFolder dir, out string host)
        {
            host = Domains.NewName("mbx");
            Domains.Add(dir, host);
            Domains.AddUser(host, "erin", "pw");
            return new MailboxCollection("erin", host);
        }

        [Fact]
        public void MailboxesAreCreatedFoundMovedRenamedAndDeleted()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host;
                MailboxCollection boxes = NewUserMailboxes(dir, out host);
                // A new user starts with exactly one mailbox, "main".
                Assert.Equal(1, boxes.Count);
                Mailbox main = boxes.GetByName("main");
                Assert.NotNull(main);
                Assert.Equal("main", main.Name);

                Assert.True(boxes.AddNew("Work"));
                // Backslash nests mailboxes: this makes Work a directory, lists the child by its
                // leaf name "Projects", and still finds it by its full path.
                Assert.True(boxes.AddNew("Work\\Projects"));
                Assert.True(boxes.AddNew("Archive"));
                Assert.True(boxes.AddNew("Old"));
                // Adding a name that already exists returns false.
                Assert.False(boxes.AddNew("Old"));
                boxes.Reload();
                // Five mailboxes: main, Work, Projects, Archive and Old.
                Assert.Equal(5, boxes.Count);
                Assert.True(boxes.GetByName("Work").IsDirectory);
                Assert.Contains(boxes.Cast<Mailbox>(), b => b.Name == "Projects");
                Assert.NotNull(boxes.GetByName("Work\\Projects"));

                // Rename Work to Jobs, move Archive into Jobs and delete Old; after Reload that
                // leaves four: main, Jobs, Jobs\Projects and Jobs\Archive.
                Assert.True(boxes.GetByName("Work").Rename("Jobs"));
                Assert.True(boxes.Move(boxes.GetIDByName("Archive"), "Jobs"));
                Assert.True(boxes.DeleteAt(boxes.GetIDByName("Old")));
                boxes.Reload();
                Assert.Null(boxes.GetByName("Work"));
                Assert.Null(boxes.GetByName("Old"));
                // Archive is no longer found at top level (-1) but only under Jobs.
                Assert.Equal(-1, boxes.GetIDByName("Archive"));
                Mailbox jobs = boxes.GetByName("Jobs");
                Assert.True(jobs.IsDirectory);
                Assert.NotEqual(-1, boxes.GetIDByName("Jobs\\Archive"));
                // The Jobs folder lies beside the Jobs mailbox's file, so it is the directory of
                // FullPath joined with "Jobs"; the moved Archive.mbx and the renamed folder's
                // Projects.uid are expected inside it.
                string jobsFolder = Path.Combine(Path.GetDirectoryName(jobs.FullPath), "Jobs");
                Assert.True(File.Exists(Path.Combine(jobsFolder, "Archive.mbx")));
                Assert.True(File.Exists(Path.Combine(jobsFolder, "Projects.uid")));
                Assert.Equal(4, boxes.Count);

                main.AddMessage(First);
                // With only the first message added, TotalSize over all mailboxes equals that
                // message's length.
                Assert.Equal((long)First.Length, boxes.TotalSize());
            }
        }

        [Fact]
        public void ATopLevelInboxFileIsRenamedOutOfTheWay()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host;
                MailboxCollection boxes = NewUserMailboxes(dir, out host);
                // A top-level "inbox" is expected to be stored as "inbox1", so no mailbox named
                // "inbox" exists.
                Assert.True(boxes.AddNew("inbox"));
                boxes.Reload();
                Assert.NotNull(boxes.GetByName("inbox1"));
                Assert.Null(boxes.GetByName("inbox"));
            }
        }

        [Fact]
        public void MessagesAreAddedReadFlaggedDeletedAndMoved()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host;
                MailboxCollection boxes = NewUserMailboxes(dir, out host);
                boxes.AddNew("Saved");
                boxes.Reload();
                Mailbox main = boxes.GetByName("main"), saved = boxes.GetByName("Saved");

                // AddMessage returns the new message's UIDL: nonzero, and different for each
                // message.
                uint one = main.AddMessage(First), two = main.AddMessage(Second);
                Assert.NotEqual(0u, one);
                Assert.NotEqual(one, two);
                Assert.Equal(2u, main.MessageCount);
                Assert.Equal(2u, main.UnreadCount);
                Assert.Equal((uint)(First.Length + Second.Length), main.Size);

                // GetMessage with false looks up by 1-based index, with true by UIDL; the
                // MbxMessage constructor given true also takes a UIDL and reports index 1 for the
                // first message.
                MbxMessage byIndex = main.GetMessage(2, false);
                Assert.Equal(two, byIndex.UIDL);
                MbxMessage byUidl = new MbxMessage(main.FullPath, one, true);
                Assert.Equal(1u, byUidl.Index);
                // LoadData fills strMessage with the exact text that was added.
                Assert.True(byUidl.LoadData());
                Assert.Equal(First, byUidl.strMessage.ToString());

                // Each flag is set by UIDL on its own message; marking one read brings UnreadCount
                // from 2 to 1.
                Assert.True(main.SetMessageRead(one, true));
                Assert.True(main.SetMessageFlagged(one, true));
                Assert.True(main.SetMessageAnswered(two, true));
                MbxMessage reread = main.GetMessage(one, true);
                Assert.True(reread.FlagRead && reread.FlagFlagged && !reread.FlagAnswered);
                Assert.True(main.GetMessage(two, true).FlagAnswered);
                Assert.Equal(1u, main.UnreadCount);
                Assert.True(main.SetMessageFlagged(one, false));
                Assert.False(main.GetMessage(one, true).FlagFlagged);

                uint[] first = { one };
                // After the move main holds 1 and Saved holds 1, and the moved message, now index
                // 1 in Saved, still carries its read flag.
                Assert.True(MbxUtility.MoveMessages(ref first, main.FullPath, saved.FullPath, true, true));
                Assert.Equal(1u, main.MessageCount);
                Assert.Equal(1u, saved.MessageCount);
                Assert.True(saved.GetMessage(1, false).FlagRead);
                // Paths relative to the system's top folder.
                IMailSystem.TopDir = dir.Path;
                string userDir = host + "\\Users\\erin\\";
                // With false the source keeps its message: main goes to 2 while Saved stays at 1.
                Assert.True(MbxUtility.MoveAllMessages(userDir + "Saved.mbx", userDir + "main.mbx", false));
                Assert.Equal(2u, main.MessageCount);
                Assert.Equal(1u, saved.MessageCount);

                uint[] second = { two };
                // After deletion a lookup of the deleted UIDL still gives an object, but with null
                // strMessage and LoadData returning false.
                Assert.True(main.DeleteMessages(ref second, true));
                Assert.Equal(1u, main.MessageCount);
                Assert.Null(main.GetMessage(two, true).strMessage);
                Assert.False(main.GetMessage(two, true).LoadData());
                Assert.True(main.DeleteAllMessages());
                Assert.Equal(0u, main.MessageCount);
                // The string form of DeleteMessages returns false on an empty mailbox.
                Assert.False(main.DeleteMessages("1|", false));
            }
        }

        [Fact]
        public void SearchFindsTheMessagesThatMeetEveryCriterion()
        {
            using (TempFolder dir = new TempFolder())
            {
                string host;
                MailboxCollection boxes = NewUserMailboxes(dir, out host);
                Mailbox main = boxes.GetByName("main");
                // Three messages: two from the same sender (Lunch, and the copy renamed to Dinner)
                // and one Report, and only the Lunch message is marked read.
                uint one = main.AddMessage(First), two = main.AddMessage(Second);
                main.AddMessage(First.Replace("Lunch", "Dinner"));
                main.SetMessageRead(one, true);
                string results = Path.Combine(dir.Path, "results.txt");

                // From matches case-insensitively, so "ALICE" finds both messages from that
                // sender.
                Assert.Equal(2, new MbxSearch { From = "ALICE" }.SearchMbx(main.FullPath, results, 10, 0));
                // All set criteria must hold, so From and Subject together leave only Lunch, and
                // the results file holds just its UIDL.
                Assert.Equal(1, new MbxSearch { From = "alice", Subject = "lunch" }.SearchMbx(main.FullPath, results, 10, 0));
                Assert.Equal(new[] { one.ToString() }, File.ReadAllLines(results));
                Assert.Equal(1, new MbxSearch { Seen = true }.SearchMbx(main.FullPath, results, 10, 0));
                // Dinner is First.Length + 1 long, below First.Length + 10, so only the longer
                // Report message passes Larger.
                Assert.Equal(1, new MbxSearch { Larger = First.Length + 10 }.SearchMbx(main.FullPath, results, 10, 0));
                Assert.Equal(new[] { two.ToString() }, File.ReadAllLines(results));
                // All three messages are addressed to erin and two are unread, so HeaderValue
                // names the header and HeaderText the text to find in it.
                Assert.Equal(2, new MbxSearch { UnSeen = true, HeaderValue = "To", HeaderText = "erin" }.SearchMbx(main.FullPath, results, 10, 0));
                // The third argument caps the result: two unread messages match but 1 is returned.
                Assert.Equal(1, new MbxSearch { UnSeen = true }.SearchMbx(main.FullPath, results, 1, 0));
                MbxSearch reused = new MbxSearch { From = "carol" };
                Assert.Equal(0, reused.SearchMbx(main.FullPath, results, 10, 0));
                // A search with no match still rewrites the results file, leaving it empty.
                Assert.Empty(File.ReadAllLines(results));
                // An empty From no longer counts as a criterion, so the reused object matches only
                // on Seen.
                reused.From = "";
                reused.Seen = true;
                Assert.Equal(1, reused.SearchMbx(main.FullPath, results, 10, 0));
                // The only read message is Lunch, so adding Subject Report matches nothing.
                Assert.Equal(0, new MbxSearch { Seen = true, Subject = "Report" }.SearchMbx(main.FullPath, results, 10, 0));
                // Day without a leading zero, three-letter English month, four-digit year; every
                // message was added today, so tomorrow's date matches none.
                string tomorrow = System.DateTime.UtcNow.AddDays(1).ToString("d-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                Assert.Equal(0, new MbxSearch { On = tomorrow }.SearchMbx(main.FullPath, results, 10, 0));
            }
        }
    }
}
