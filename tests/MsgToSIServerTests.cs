/*
 * Drives MsgToSIServer's non-public OnStart and OnStop through reflection, then checks what they
 * leave in the process-wide ServiceStatusPublishManager queue and in the UE folder, which the stub
 * scanner empties. Each test except the stop test drains the queue first, so statuses left by
 * earlier tests don't skew counts or order. The tests cover the start and stop statuses, one
 * status per scanned file, the text a named pipe client reads, and the queue's cap of 1000
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using IL.Common;
using IxviTra.Adapter.MsgToSIServer;
using Xunit;

// One class, so the tests that share the ServiceStatusPublishManager singleton run one at a time.
public class MsgToSIServerTests
{
    /// <summary>
    /// One shared instance, so a test that leaves messages behind changes what the next test sees
    /// unless that test drains first.
    /// </summary>
    static readonly ServiceStatusPublishManager Queue = ServiceStatusPublishManager.Instance;
    static readonly string UE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UE");

    // Called as the service control manager calls them.
    static void Call(MsgToSIServer service, string name)
    {
        // OnStart takes a string array, so it gets an empty one; OnStop takes no arguments, so it
        // gets null.
        typeof(MsgToSIServer).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(service, name == "OnStart" ? new object[] { new string[0] } : null);
    }

    static List<LogModel> Drain()
    {
        var models = new List<LogModel>();
        LogEventArgs e;
        // GetMessage gives null once the queue is empty, which ends the loop.
        while ((e = Queue.GetMessage()) != null)
            models.Add(e.LogModel);
        return models;
    }

    /// <summary>
    /// The same object is both queued and used to build the expected pipe text, so both hold the
    /// same LogTime.
    /// </summary>
    static LogEventArgs Log(string id, string message, string error)
    {
        return new LogEventArgs { LogTime = DateTime.Now, LogModel = new LogModel { MessageID = id, Message = message, ErrorMsg = error } };
    }

    [Fact]
    public void StartQueuesItselfAndEveryScannedFile()
    {
        Drain();
        Directory.CreateDirectory(UE);
        File.WriteAllText(Path.Combine(UE, "good.hl7"), "MSH|^~\\&|A|B");
        File.WriteAllText(Path.Combine(UE, "bad.hl7"), "not HL7");
        var service = new MsgToSIServer();
        Call(service, "OnStart");
        try
        {
            var seen = new List<LogModel>();
            // Polls up to 50 times, 100 ms apart (about five seconds), until it has the start
            // status plus one per file; the scanner pauses a second between rounds.
            for (int i = 0; i < 50 && seen.Count < 3; i++, Thread.Sleep(100))
                seen.AddRange(Drain());
            Assert.Equal("服务启动", seen[0].Message);
            var good = seen.Single(m => m.MessageID == "good");
            Assert.Equal("MSH|^~\\&|A|B", good.Message);
            Assert.Null(good.ErrorMsg);
            var bad = seen.Single(m => m.MessageID == "bad");
            Assert.Equal("not HL7", bad.Message);
            // The stub scanner sets an error for any text that does not start with MSH.
            Assert.NotEmpty(bad.ErrorMsg);
            // The scanner deletes each file after reporting it.
            Assert.Empty(Directory.GetFiles(UE));
        }
        finally
        {
            Call(service, "OnStop");
        }
    }

    [Fact]
    public void StopQueuesItselfAndStopsTheScanner()
    {
        var service = new MsgToSIServer();
        Call(service, "OnStart");
        Call(service, "OnStop");
        Assert.Contains(Drain(), m => m.Message == "服务停止");
        Directory.CreateDirectory(UE);
        var file = Path.Combine(UE, "late.hl7");
        File.WriteAllText(file, "MSH|late");
        // 2500 ms covers more than two one-second scanner rounds, so a scanner still running would
        // have deleted the file.
        Thread.Sleep(2500);
        Assert.True(File.Exists(file));
        File.Delete(file);
    }

    [Fact]
    public void PipeClientGetsQueuedStatusesInOrderThenHeartbeat()
    {
        Drain();
        var first = Log("1", "first", null);
        var second = Log("2", "second", "failed");
        Queue.AppendMessage(first);
        Queue.AppendMessage(second);
        using (var client = new NamedPipeClientStream(".", ApplictStatic.ServerName, PipeDirection.InOut))
        {
            client.Connect(10000);
            var buffer = new byte[4096];
            Func<string> read = () => Encoding.UTF8.GetString(buffer, 0, client.Read(buffer, 0, buffer.Length));
            // Each Read is expected to return exactly one status; a null ErrorMsg gives True, and
            // an error is appended as a fourth field.
            Assert.Equal(string.Format("时间:{0}  是否成功:True 消息ID:1 消息内容:first  ", first.LogTime), read());
            Assert.Equal(string.Format("时间:{0}  是否成功:False 消息ID:2 消息内容:second   错误消息:failed", second.LogTime), read());
            // With the queue empty, the publisher sends this fixed heartbeat text instead.
            Assert.Equal("无消息输出", read());
        }
        // The publisher finds the client gone only at its next write, after its ten second pause;
        // the status it could not send stays queued for the next client.
        var third = Log("3", "third", null);
        Queue.AppendMessage(third);
        // 12 seconds outlasts the publisher's ten-second pause, so its failed write has already
        // happened.
        Thread.Sleep(12 * 1000);
        Assert.Same(third, Queue.GetMessage());
    }

    [Fact]
    public void QueueDropsTheOldestPastItsCap()
    {
        Drain();
        // Queues 1001 entries with ids 0 to 1000; at a cap of 1000 only id 0 is dropped, leaving
        // "1" first and "1000" last.
        for (int i = 0; i <= 1000; i++)
            Queue.AppendMessage(Log(i.ToString(), "", null));
        var ids = Drain().Select(m => m.MessageID).ToList();
        Assert.Equal(1000, ids.Count);
        Assert.Equal("1", ids[0]);
        Assert.Equal("1000", ids[999]);
    }
}
