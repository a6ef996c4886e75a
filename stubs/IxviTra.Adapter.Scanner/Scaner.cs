// Stand-in for the maker's scanner library, which can't be had: only the members that
// MsgToSIServer calls. It takes each *.hl7 file from the folders, reports it and deletes it.
using System;
using System.IO;
using System.Threading;
using IL.Common;

namespace IxviTra.Adapter.Scanner
{
    public class Scaner
    {
        volatile bool _stopped;

        /// <summary>
        /// Runs on the caller's thread until Stop, scanning the folders about once a second.
        /// </summary>
        public void Start(string[] folders, EventHandler<LogEventArgs> messageLog)
        {
            while (!_stopped)
            {
                foreach (var folder in folders)
                {
                    Directory.CreateDirectory(folder);
                    foreach (var file in Directory.GetFiles(folder, "*.hl7"))
                    {
                        var text = File.ReadAllText(file);
                        messageLog(this, new LogEventArgs()
                        {
                            LogTime = DateTime.Now,
                            LogModel = new LogModel()
                            {
                                MessageID = Path.GetFileNameWithoutExtension(file),
                                Message = text,
                                ErrorMsg = text.StartsWith("MSH") ? null : "不是HL7消息"
                            }
                        });
                        File.Delete(file);
                    }
                }
                Thread.Sleep(1000);
            }
        }

        public void Stop()
        {
            _stopped = true;
        }
    }
}
