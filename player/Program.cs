// The player: the host's part of the engine stand-in. It knows each program's scene list, loads scene 0,
// runs frames and reads the console (PLAN.md "The console").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
    // Root prefabs of each program's scenes (build index order), as a built player knows its build settings.
    static readonly Dictionary<string, string[][]> Programs = new Dictionary<string, string[][]>
    {
        ["launcher"] = new[] { new[] { "scenes/Launcher" } },
        ["view"] = new[] { new[] { "scenes/View" } },
        ["menu"] = new[] { new[] { "scenes/Loading" }, new[] { "scenes/Menu" } },
        ["single"] = new[] { new[] { "scenes/Loading" }, new[] { "scenes/Single" } },
    };

    // The name each program is started under (the install's file names, as LoginPanel and LoginStartUp know them).
    static readonly Dictionary<string, string> ByExecutable = new Dictionary<string, string>
    {
        ["FentaRoVirtual"] = "launcher",
        ["FentaRoVirtualView"] = "view",
        ["FentaRoVirtualMenu"] = "menu",
        ["FentaRoVirtualSingle"] = "single",
    };

    static int Main()
    {
        string exe = Environment.ProcessPath ?? "FentaRoVirtual";
        string exeName = Path.GetFileNameWithoutExtension(exe);
        string program = Environment.GetEnvironmentVariable("STUDIO_PROGRAM");
        if (string.IsNullOrEmpty(program) && !ByExecutable.TryGetValue(exeName, out program))
        {
            Console.Error.WriteLine("Start the player as FentaRoVirtual, FentaRoVirtualView, FentaRoVirtualMenu or FentaRoVirtualSingle.");
            return 2;
        }
        string assets = Environment.GetEnvironmentVariable("STUDIO_ASSETS") ?? FindAssets(AppContext.BaseDirectory);
        string data = Environment.GetEnvironmentVariable("STUDIO_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config/unity3d/FentaRo/FentaRoVirtual");
        Directory.CreateDirectory(data);
        var scenes = new List<string[]>(Programs[program]);
        Engine.Init(new EngineSettings
        {
            DataPath = Path.Combine(Path.GetDirectoryName(exe), exeName + "_Data"),
            StreamingAssetsPath = Path.Combine(assets, "StreamingAssets"),
            PersistentDataPath = data,
            ResourcesPath = Path.Combine(assets, "Resources"),
            Scenes = scenes,
        });

        // A program started by another one (the launcher starts the View and the Menu) shares its parent's
        // terminal, so it reads its console from the fifo <data>/console/<program> instead of standard input.
        bool child = Environment.GetEnvironmentVariable("STUDIO_PARENT") != null;
        Environment.SetEnvironmentVariable("STUDIO_PARENT", program);
        var commands = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string fifo = Path.Combine(data, "console", program);
            if (child)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fifo));
                File.Delete(fifo);
                mkfifo(fifo, 0x1b6);
            }
            do
            {
                using (TextReader input = child ? new StreamReader(fifo) : Console.In)
                {
                    string line;
                    while ((line = input.ReadLine()) != null) commands.Add(line);
                }
            } while (child);
            commands.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        Engine.LoadScene(0);
        var console = new GameConsole();
        var clock = Stopwatch.StartNew();
        while (!Engine.QuitRequested)
        {
            long start = clock.ElapsedMilliseconds;
            Engine.Frame();
            if (!console.Waiting(clock.ElapsedMilliseconds))
            {
                if (commands.TryTake(out string command)) console.Run(command, clock.ElapsedMilliseconds);
                else if (commands.IsCompleted) break;
            }
            int rest = 16 - (int)(clock.ElapsedMilliseconds - start);
            if (rest > 0) Thread.Sleep(rest);
        }
        Engine.ApplicationQuit();
        Console.Out.Flush();
        return 0;
    }

    [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
    static extern int mkfifo(string path, int mode);

    static string FindAssets(string dir)
    {
        for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
        {
            string candidate = Path.Combine(d.FullName, "Assets");
            if (Directory.Exists(Path.Combine(candidate, "Resources"))) return candidate;
        }
        return Path.Combine(dir, "Assets");
    }
}
