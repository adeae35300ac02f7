using log4net;
using log4net.Config;

namespace Actions {

    /// <summary>
    /// Starts the service: log4net from the config file, then the Processor until stopped.
    /// </summary>
    public class Program {
        public static void Main(string[] args) {
            XmlConfigurator.Configure();
            ILog logger = LogManager.GetLogger(typeof(Program));
            new Processor(logger).Run();
        }
    }
}
