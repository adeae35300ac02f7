/*
 * Mails a captured log when a file transfer fails. MailingMemoryAppender buffers log events in
 * memory while attached to the root logger between Activate and Deactivate. EmailLog formats those
 * events as HTML and hands the body to SmtpEmailSender, which reads every SMTP parameter from the
 * settings through SmtpConfigurationFromSettings and sends one high-priority message.
 */
using System.IO;
using System.Collections.Specialized;
using System.Net;
using System.Net.Mail;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Actions {
    public class SmtpConfigurationFromSettings {
        public string AlertTo { get; set; }
        public string AlertFrom { get; set; }
        public string AlertSubject { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public bool EnableSsl { get; set; }

        /// <summary>
        /// A missing or malformed smtpPort or smtpEnableSsl makes int.Parse or bool.Parse throw;
        /// the string properties are simply null when their keys are absent.
        /// </summary>
        public SmtpConfigurationFromSettings (NameValueCollection settings) {
            AlertTo = settings["smtpAlertTo"];
            AlertFrom = settings["smtpAlertFrom"];
            AlertSubject = settings["smtpAlertSubject"];
            Username = settings["smtpUsername"];
            Password = settings["smtpPassword"];
            Host = settings["smtpHost"];
            Port = int.Parse(settings["smtpPort"]);
            EnableSsl = bool.Parse(settings["smtpEnableSsl"]);
        }
    }

    public class SmtpEmailSender {
        /// <summary>
        /// Static, so every instance shares one logger and each constructor call overwrites it,
        /// with null when the default argument is used.
        /// </summary>
        static ILog _logger;

        public SmtpEmailSender (ILog logger = null) {
            _logger = logger;
        }

        /// <summary>
        /// Builds a fresh client and message on every call and disposes both at the end of the
        /// method; exceptions from Send reach the caller.
        /// </summary>
        public void SendMessage(string message, NameValueCollection settings) {
            SmtpConfigurationFromSettings SmtpConfiguration = new SmtpConfigurationFromSettings (settings);

            NetworkCredential basicCredential =
                new NetworkCredential (SmtpConfiguration.Username, SmtpConfiguration.Password);

            using SmtpClient client =
                new SmtpClient (SmtpConfiguration.Host, SmtpConfiguration.Port);
            client.EnableSsl = SmtpConfiguration.EnableSsl;
            client.Credentials = basicCredential;

            using MailMessage message_to_send = new MailMessage ();
            message_to_send.To.Add (SmtpConfiguration.AlertTo);
            message_to_send.From = new MailAddress (SmtpConfiguration.AlertFrom, "Edison Transport");
            message_to_send.Subject = SmtpConfiguration.AlertSubject;
            message_to_send.IsBodyHtml = true;
            message_to_send.Body = message;
            message_to_send.Priority = MailPriority.High;
            client.Send (message_to_send);
        }
    }

    public class MailingMemoryAppender : MemoryAppender {
        PatternLayout layout;

        public MailingMemoryAppender() {
            layout = new PatternLayout ();
            // Each event renders as date, level left-aligned in five columns, message and newline.
            layout.ConversionPattern = "%d %-5p %m%n";
            layout.ActivateOptions ();
            this.Layout = layout;
            this.ActivateOptions ();
        }

        /// <summary>
        /// Attaching to the root means events from every logger in the repository are captured
        /// until Deactivate.
        /// </summary>
        public void Activate () {
            ((Hierarchy)LogManager.GetRepository ()).Root.AddAppender (this);
        }

        public void Deactivate () {
            ((Hierarchy)LogManager.GetRepository ()).Root.RemoveAppender (this);
        }

        public void EmailLog(string filename, NameValueCollection settings) {
            var body = "<h3>Ett fel inträffade vid sändning av en fil till BGC!</h3>";
            body += "<p>FTP-sändaren kunde inte föra över filen " + filename + "</p>";
            body += "<p>Nedanstående detaljerade information om överföringen har loggats av FTP-sändaren:</p>";
            // Each buffered event is rendered with the same layout, and its exception text is
            // appended when it has one.
            foreach (var item in GetEvents()) {
                var writer = new StringWriter();
                layout.Format(writer, item);
                body += ToHtml(writer.ToString());
                if (item.ExceptionObject != null) body += ToHtml(item.GetExceptionString() + "\n");
            }

            SmtpEmailSender EmailSender = new SmtpEmailSender();
            EmailSender.SendMessage(body, settings);
        }

        private string ToHtml(string text) {
            // Newlines become <br> and spaces &nbsp;, so the layout's column padding survives in
            // HTML; for example "a  b\n" becomes "a&nbsp;&nbsp;b<br>".
            return text.Replace("\n", "<br>").Replace(" ", "&nbsp;");
        }

    }
}
