/*
 * Tests the queue's hand-out rules, Mover's behaviour when an action fails, and two actions:
 * DummyAction logging the login, and SendMassEmail's answer. Each test works in its own temp
 * folder.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using Actions;
using FileMover;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace Transport.Tests {

    public class FileMoverTests {

        [Fact]
        public void QueueHandsOutEachSettledFileOnce() {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string settled = Path.Combine(folder, "settled.txt");
            string vanished = Path.Combine(folder, "vanished.txt");
            string fresh = Path.Combine(folder, "fresh.txt");
            File.WriteAllText(settled, "");
            // Aged one minute, so it counts as settled at once.
            File.SetLastWriteTimeUtc(settled, DateTime.UtcNow.AddMinutes(-1));
            File.WriteAllText(fresh, "");
            Queue queue = new Queue(LogManager.GetLogger("Tests"));
            // Queued before the file exists.
            queue.Add(vanished, null, folder);
            queue.Add(fresh, null, folder);
            queue.Add(settled, null, folder);
            // The second Add is ignored, so settled can come out only once.
            queue.Add(settled, null, folder);

            // The first Ripoff walks the queue in order: vanished is missing and dropped, fresh is
            // under one second old and skipped, and settled is returned.
            Assert.Equal(settled, queue.Ripoff().Filename);
            // Only fresh is left, and it is still too new.
            Assert.Null(queue.Ripoff());
            // Creating vanished now does not bring it back, since it was already dropped.
            File.WriteAllText(vanished, "");
            File.SetLastWriteTimeUtc(vanished, DateTime.UtcNow.AddMinutes(-1));
            // After 1.1 s fresh passes the one-second rule; the final null shows that vanished is
            // no longer queued.
            Thread.Sleep(1100);
            Assert.Equal(fresh, queue.Ripoff().Filename);
            Assert.Null(queue.Ripoff());
        }

        [Fact]
        public void FailingActionLeavesTheFilesWhereTheyAre() {
            string filename = BGCTests.Write(BGCTests.Lb);
            string folder = Path.GetDirectoryName(filename);
            Mover mover = new Mover(LogManager.GetLogger("Tests"));
            mover.ActionBag.AddAction(new FTPSendAction());

            // The key is 9 characters, not the 32 Sealer demands, and Mover creates Archive only
            // after every action has returned, so this failure leaves no Archive.
            Assert.False(mover.ApplyActionsAndArchive(filename, BGCTests.Settings(false, "not a key"), folder));

            Assert.True(File.Exists(filename));
            Assert.False(Directory.Exists(Path.Combine(folder, "Archive")));
        }

        [Fact]
        public void DummyActionLogsTheLogin() {
            MemoryAppender appender = new MemoryAppender();
            // MemoryAppender keeps the rendered messages so the test can read the log.
            BasicConfigurator.Configure(appender);
            string filename = BGCTests.Write("any file\n");
            Mover mover = new Mover(LogManager.GetLogger("Tests"));
            mover.ActionBag.AddAction(new DummyAction());

            Assert.True(mover.ApplyActionsAndArchive(filename, new NameValueCollection { { "CustomerId", "22" } }, Path.GetDirectoryName(filename)));

            // The logged login is the CustomerId setting.
            Assert.Contains(appender.GetEvents(), e => e.RenderedMessage == "pay.txt: Dummy action performed with login 22.");
        }

        [Fact]
        public void SendMassEmailOnlyAnswersEtt() {
            // Only the exact casing "Ett" gives true.
            Assert.True(new SendMassEmail().SendEmails("Ett"));
            Assert.False(new SendMassEmail().SendEmails("ett"));
        }
    }
}
