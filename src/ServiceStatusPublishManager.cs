using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Pipes;
using System.Diagnostics;
using IL.Common;

namespace IxviTra.Adapter.MsgToSIServer
{
    public class ServiceStatusPublishManager
    {
        /// <summary>
        /// The queue is capped at this many entries; the oldest is dropped once the cap is
        /// exceeded.
        /// </summary>
        const int MAX_LENGTH = 1000;
        const string PIPENAME = ApplictStatic.ServerName;
        //Array of service messages
        private List<LogEventArgs> _msgs;
        //Worker that publishes the messages
        private ManagerImple _managerImp;
        //Constructor for service messages
        protected ServiceStatusPublishManager()
        {
            //Setup the worker thread
            _managerImp = new ManagerImple(this);
            //Setup the service messages queue
            _msgs = new List<LogEventArgs>();
        }
        //Singleton
        public static readonly ServiceStatusPublishManager Instance = new ServiceStatusPublishManager();

        //Method to append a service status message to the trace queue
        public void AppendMessage(LogEventArgs msg)
        {
            lock (this)
            {
                _msgs.Add(msg);
                if (_msgs.Count > MAX_LENGTH)
                {
                    _msgs.RemoveAt(0);
                }
            }
        }

        //Returns a service status message from the queue
        public LogEventArgs GetMessage()
        {
            LogEventArgs msg;
            //lock the queue when accessing
            lock (this)
            {
                if (_msgs.Count <= 0)
                    return null;

                //Grab the message from the top of the queue
                msg = _msgs[0];
                _msgs.Remove(msg);
                return msg;
            }
        }
        #region Nested
        //Class that implements the main manager functionality
        class ManagerImple
        {
            //Reference to parent trace object
            private ServiceStatusPublishManager _trace;

            //The main thread
            private System.Threading.Thread _thread;

           
            //Constructor 
            public ManagerImple(ServiceStatusPublishManager trace)
            {
                _trace = trace;

                //Create the thread that will process client connections
                _thread = new System.Threading.Thread(
                    new System.Threading.ParameterizedThreadStart(
                    WriteServiceStatus)
                    );
                // The publishing thread starts as soon as the singleton is created, with the first
                // AppendMessage call, and runs for the life of the process as a background thread,
                // so that it does not keep the process alive after the service stops.
                _thread.IsBackground = true;
                _thread.Start();
            }
            //Thread method that publishes server status to clients
            private void WriteServiceStatus(object stats)
            {
                // After any disconnect or pipe error a fresh pipe instance is created, so clients
                // can reconnect indefinitely.
                while (true)
                {
                    try
                    {
                        // Byte mode, the only one Mono supports on Linux; each Write is flushed and
                        // followed by a pause. Up to ten instances of this pipe name may exist at once.
                        using (var serverStream = new NamedPipeServerStream(PIPENAME, 
                            PipeDirection.InOut, 10, PipeTransmissionMode.Byte))
                        {
                            serverStream.WaitForConnection();
                            while (serverStream.IsConnected)
                            {
                                Debug.WriteLine("serverStream.IsConnected", PIPENAME);
                                bool issucc = false;
                                LogEventArgs log = null;
                                // Drains the whole queue while the client stays connected; each
                                // message sent here is gone and will not reach a later client.
                                while ((log = _trace.GetMessage()) != null)
                                {
                                    // "Success" is true when ErrorMsg is empty, and the error text
                                    // is appended only in the failure case.
                                    var msg = string.Format("时间:{0}  是否成功:{1} 消息ID:{2} 消息内容:{3}  ",
                                        log.LogTime,
                                        string.IsNullOrEmpty(log.LogModel.ErrorMsg),
                                        log.LogModel.MessageID,
                                        log.LogModel.Message);
                                    if (!string.IsNullOrEmpty(log.LogModel.ErrorMsg))
                                    {
                                        msg += " 错误消息:" + log.LogModel.ErrorMsg;
                                    }
                                    var bytes = Encoding.UTF8.GetBytes(msg);
                                    try
                                    {
                                        serverStream.Write(bytes, 0, bytes.Length);
                                        serverStream.Flush();
                                    }
                                    catch
                                    {
                                        // The client is gone: the message goes back to the front
                                        // of the queue for the next client.
                                        lock (_trace)
                                        {
                                            _trace._msgs.Insert(0, log);
                                        }
                                        throw;
                                    }
                                    issucc = true;
                                    // A 100 ms pause between messages spaces out the writes to the
                                    // client.
                                    System.Threading.Thread.Sleep(100);
                                }
                                if (!issucc)
                                {
                                    // Sent when the queue was empty on this pass, so the client
                                    // still gets a heartbeat, followed by a ten second wait.
                                    var bytes = Encoding.UTF8.GetBytes("无消息输出");
                                    serverStream.Write(bytes, 0, bytes.Length);
                                    serverStream.Flush();
                                    System.Threading.Thread.Sleep(10 * 1000);//10秒后继续输出
                                }
                                System.Threading.Thread.Sleep(1000);//1秒后继续输出
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Write failures after a client disconnects land here, and the outer loop
                        // then opens a new pipe.
                        Debug.WriteLine(ex.ToString(), PIPENAME);
                    }
                }
                
            }
        }
        #endregion
    }
}
