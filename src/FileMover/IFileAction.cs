using System.Collections.Generic;
using System.Collections.Specialized;
using log4net;

namespace FileMover {

    /// <summary>
    /// An action that the Mover applies to each file it takes from the queue.
    /// </summary>
    public interface IFileAction {
        bool MatchFileType(string filename, NameValueCollection settings);

        // Files that the action writes and that belong with the input are added to
        // additionalFileBag, so they are archived with it.
        void ProcessFile(string filename, List<string> additionalFileBag, NameValueCollection settings);

        string Name { get; }

        void SetLogger(ILog logger);
    }
}
