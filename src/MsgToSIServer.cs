/*
 * Runs as a service whose real work is a Scaner started on a thread-pool worker and stopped at
 * shutdown. OnStart posts a start message to ServiceStatusPublishManager and writes the same text
 * at three levels to four log categories. It then queues DoTask once, guarded by _addPool. DoTask
 * appends the UE folder to the process PATH and passes it to the scanner, along with sp_MessageLog
 * as the callback. OnStop posts a stop message, stops the scanner and then blocks for ten seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using IxviTra.Adapter.Scanner;
using IL.Common;
namespace IxviTra.Adapter.MsgToSIServer
{
    public partial class MsgToSIServer : ServiceBase
    {
        /// <summary>
        /// Set after the first queueing, so a repeated OnStart does not start a second scanner
        /// task.
        /// </summary>
        bool _addPool = false;
        Scaner scanner = new Scaner();
        public MsgToSIServer()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            sp_MessageLog(null, new LogEventArgs()
            {
                LogTime = DateTime.Now,
                LogModel = new LogModel()
                {
                    Message = "服务启动"
                }
            });
            LogHelper.LogDebug("服务启动",LogCatagories.A_一般日志);
            LogHelper.LogInfo("服务启动", LogCatagories.A_一般日志);
            LogHelper.LogError("服务启动", LogCatagories.A_一般日志);
            LogHelper.LogDebug("服务启动", LogCatagories.B_应用日志);
            LogHelper.LogInfo("服务启动", LogCatagories.B_应用日志);
            LogHelper.LogError("服务启动", LogCatagories.B_应用日志);
            LogHelper.LogDebug("服务启动", LogCatagories.D_接口日志);
            LogHelper.LogInfo("服务启动", LogCatagories.D_接口日志);
            LogHelper.LogError("服务启动", LogCatagories.D_接口日志);
            LogHelper.LogDebug("服务启动", LogCatagories.E_清洗日志);
            LogHelper.LogInfo("服务启动", LogCatagories.E_清洗日志);
            LogHelper.LogError("服务启动", LogCatagories.E_清洗日志);
            Debug.WriteLine("OnStart", ApplictStatic.ServerName);
            if (!_addPool)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(DoTask));
                _addPool = true;
            }
        }

        private void DoTask(object state)
        {
            string[] dlls ={"UE"};
            if (dlls.Length > 0)
            {
                // The UE folder sits under the application's base directory.
                var runDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dlls[0]);
                var path = Environment.GetEnvironmentVariable("path") + ";" + runDir;
                Environment.SetEnvironmentVariable("path", path);
                scanner.Start(new string[] 
                {
                    runDir
                }, sp_MessageLog);
            }
            
        }

        protected override void OnStop()
        {
            sp_MessageLog(null, new LogEventArgs()
            {
                LogTime = DateTime.Now,
                LogModel = new LogModel()
                {
                    Message = "服务停止"
                }
            });
            scanner.Stop();
            Thread.Sleep(10 * 1000);
        }
        /// <summary>
        /// Lifecycle messages, and anything the scanner reports through this callback, land in the
        /// publish queue, which keeps at most 1000 entries.
        /// </summary>
        private void sp_MessageLog(object sender, LogEventArgs e)
        {
            ServiceStatusPublishManager.Instance.AppendMessage(e);
        }
    }
}
