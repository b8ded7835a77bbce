using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace CdMsg
{
    /// <summary>
    /// Split mode (AppMain.IsSplit): the Menu (the program with a UIProcess) and the View each listen on a
    /// socket in the shared data folder. A call goes to the other program and returns once it has run on that
    /// program's main thread; while it waits, calls from the other side are run here.
    /// </summary>
    public static class ProcessChannel
    {
        // The Menu cannot work before the View is up, so its calls wait for it; the View runs without a Menu.
        const int MenuWaitsForView = 30000;
        static Socket listener;
        static string self;
        static readonly ConcurrentQueue<(FunCall call, ManualResetEventSlim done)> incoming = new ConcurrentQueue<(FunCall, ManualResetEventSlim)>();

        public static bool Split
        {
            get
            {
                AppMain.AppMain app = AppMain.AppMain.GetInstance();
                return app != null && app.IsSplit;
            }
        }

        static string SocketPath(string name)
        {
            return Path.Combine(FilePath.DataPath, "ipc", name);
        }

        /// <summary>Starts serving the other program's calls (split mode only).</summary>
        public static void Listen()
        {
            if (listener != null || !Split)
            {
                return;
            }
            self = UIProcess.GetInstance() != null ? "menu" : "view";
            string path = SocketPath(self);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Delete(path);
            listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            listener.Bind(new UnixDomainSocketEndPoint(path));
            listener.Listen(8);
            new Thread(() =>
            {
                while (true)
                {
                    Socket peer = listener.Accept();
                    new Thread(() => Serve(peer)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(Socket peer)
        {
            using (var stream = new NetworkStream(peer, true))
            using (var reader = new StreamReader(stream))
            using (var writer = new StreamWriter(stream) { AutoFlush = true })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var done = new ManualResetEventSlim();
                    incoming.Enqueue((JsonConvert.DeserializeObject<FunCall>(line), done));
                    Engine.RunOnMainThread(Pump);
                    done.Wait();
                    writer.WriteLine("done");
                }
            }
        }

        static void Pump()
        {
            while (incoming.TryDequeue(out var item))
            {
                ProcessSender.Dispatch(item.call);
                item.done.Set();
            }
        }

        /// <summary>Runs the call in the other program.</summary>
        public static void Call(FunCall call)
        {
            Listen();
            string other = self == "menu" ? "view" : "menu";
            Socket socket = Connect(SocketPath(other), self == "menu" ? MenuWaitsForView : 0);
            if (socket == null)
            {
                Debug.LogWarning("ProcessCall: the " + other + " program is not running: " + call);
                return;
            }
            using (var stream = new NetworkStream(socket, true))
            using (var reader = new StreamReader(stream))
            using (var writer = new StreamWriter(stream) { AutoFlush = true })
            {
                writer.WriteLine(JsonConvert.SerializeObject(call));
                var reply = reader.ReadLineAsync();
                while (!reply.IsCompleted)
                {
                    Pump();
                    Thread.Sleep(1);
                }
            }
        }

        static Socket Connect(string path, int waitMs)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    socket.Connect(new UnixDomainSocketEndPoint(path));
                    return socket;
                }
                catch (SocketException)
                {
                    socket.Dispose();
                    if (clock.ElapsedMilliseconds >= waitMs)
                    {
                        return null;
                    }
                    Pump();
                    Thread.Sleep(50);
                }
            }
        }
    }
}
