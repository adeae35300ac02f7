/*
 * Runs one Processor on a background thread over in1 and in3 and checks its results on disk. Files
 * present before start and files written later both end up in Archive. A failing LB transfer
 * leaves its file in place and produces an alert mail. Tests poll with WaitFor because the
 * Processor works on its own schedule; mails are read from a folder and their bodies decoded from
 * base64.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Actions;
using log4net;
using log4net.Config;
using Xunit;

namespace Transport.Tests {

    /// <summary>
    /// One Processor for the whole run, on the folders of the test config (monitor1 and monitor3).
    /// </summary>
    public class ProcessorFixture {
        public const string Root = "/tmp/transport-tests";

        public ProcessorFixture() {
            // Starts from an empty tree, so results of an earlier run cannot satisfy the waits.
            if (Directory.Exists(Root)) {
                Directory.Delete(Root, true);
            }
            Directory.CreateDirectory(Root + "/in1");
            Directory.CreateDirectory(Root + "/in3");
            File.WriteAllText(Root + "/in1/early.txt", "there before the start\n");
            // Aged one minute so the queue hands it out without waiting; it shows that files
            // already there at start get queued.
            File.SetLastWriteTimeUtc(Root + "/in1/early.txt", DateTime.UtcNow.AddMinutes(-1));
            BasicConfigurator.Configure();
            Processor processor = new Processor(LogManager.GetLogger("Tests"));
            // A background thread does not keep the test process alive after the run.
            new Thread(processor.Run) { IsBackground = true }.Start();
        }

        public static bool WaitFor(Func<bool> condition) {
            // Up to 300 tries 100 ms apart, about 30 seconds, then one last check decides the
            // result.
            for (int i = 0; i < 300 && !condition(); i++) {
                Thread.Sleep(100);
            }
            return condition();
        }
    }

    /// <summary>
    /// xUnit creates ProcessorFixture once and shares it with every class in this collection, so
    /// one Processor serves all these tests.
    /// </summary>
    [CollectionDefinition("Processor")]
    public class ProcessorCollection : ICollectionFixture<ProcessorFixture> {
    }

    [Collection("Processor")]
    public class ProcessorTests {
        private const string Root = ProcessorFixture.Root;

        [Fact]
        public void FilesOfEachWatchedFolderAreArchived() {
            File.WriteAllText(Root + "/in1/note.txt", "no BGC kind\n");
            File.WriteAllText(Root + "/in3/note.txt", "no BGC kind\n");

            Assert.True(ProcessorFixture.WaitFor(() => File.Exists(Root + "/in1/Archive/note.txt") && File.Exists(Root + "/in3/Archive/note.txt")));
            Assert.True(File.Exists(Root + "/in1/Archive/early.txt"));
            // The original is gone because Mover moves files rather than copying them.
            Assert.False(File.Exists(Root + "/in1/note.txt"));
        }

        [Fact]
        public void FailedTransferMailsTheFilesLog() {
            // A unique name picks this run's mail out of a folder that may hold older ones.
            string name = "alert" + DateTime.UtcNow.Ticks + ".txt";
            File.WriteAllText(Root + "/in3/" + name, BGCTests.Lb);

            string mail = null;
            // The mail is captured inside the condition so the checks below can read it.
            Assert.True(ProcessorFixture.WaitFor(() => (mail = Mails().FirstOrDefault(m => m.Contains(name))) != null));
            Assert.Contains("To: alerts@localhost", mail);
            Assert.Contains("Subject: Transfer to BGC failed", mail);
            Assert.Contains("Content-Type: text/html", mail);
            Assert.Contains("(530)", mail);
            // A failed transfer leaves the file where it was.
            Assert.True(File.Exists(Root + "/in3/" + name));
        }

        private static string[] Mails() {
            return Directory.GetFiles("/tmp/transport/mail/new").Select(File.ReadAllText).Select(Decode).ToArray();
        }

        // The stand-in keeps each message as it came: headers, then the body in base64.
        private static string Decode(string mail) {
            // Headers end at the first blank line, and the rest, still starting with those line
            // breaks, is decoded, since base64 decoding skips white space; a mail with no blank
            // line makes Substring throw.
            int body = mail.IndexOf("\n\n");
            return mail.Substring(0, body) + Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(body)));
        }
    }
}
