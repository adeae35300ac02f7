/*
 * Sets up folder watchers that feed a shared queue, then drains that queue forever and runs the
 * configured actions on each file. Run polls the queue and captures each file's log in a new
 * MailingMemoryAppender. It mails that log when processing reports failure.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Threading;
using FileMover;
using log4net;

namespace Actions {
public class Processor {
    private ILog _logger;
    private Queue queue;
		private List<Watcher> watchers;
		private Mover mover;

    public Processor (ILog logger) {
			_logger = logger;
			_logger.Info("Starting Edison Transport");

			queue = new Queue (_logger);

			watchers = new List<Watcher>();
			// Reads config sections monitors/monitor1 through monitors/monitor10; a missing
			// section or one without MonitorPath is skipped, so the numbering may have gaps.
			for (int index = 1; index <= 10; index++) {
				NameValueCollection monitorSettings = (NameValueCollection)ConfigurationManager.GetSection(string.Format("monitors/monitor{0}",index));
				string monitorPath = monitorSettings != null ? monitorSettings["MonitorPath"] : null;
				if (monitorPath != null) {
					// We want to watch a path
					_logger.InfoFormat("Monitoring folder \"{0}\\*.*\"", monitorPath);
					var watcher = new Watcher(queue, _logger, monitorSettings);
					watcher.Watch(monitorPath, "*.*");
					watchers.Add(watcher);
				}
			}

			mover = new Mover(_logger);
			// FTPSendAction is the only action registered here.
			mover.ActionBag.AddAction(new FTPSendAction());
    }

    public void Run() {
			while (true) {
				var queueEntry = queue.Ripoff();
				if (queueEntry != null) {
					// we got something, let's process it
					MailingMemoryAppender appender = new MailingMemoryAppender();
					appender.Activate();
					_logger.InfoFormat("{0}: Started processing file", Path.GetFileName(queueEntry.Filename));

					bool success = mover.ApplyActionsAndArchive(queueEntry.Filename, queueEntry.Settings, queueEntry.BasePath);

					_logger.InfoFormat("{0}: Finished processing file", Path.GetFileName(queueEntry.Filename));
					if (!success) {
						appender.EmailLog(Path.GetFileName(queueEntry.Filename), queueEntry.Settings);
					}
					appender.Deactivate();

				}
				// The 50 ms pause runs after every iteration, whether or not an entry was taken.
				Thread.Sleep(50);
			}
    }
}

}
