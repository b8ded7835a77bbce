/*
 * Starts one built program from build/ under Root, with its data folder and asset folder passed in
 * environment variables, and gathers its standard output and error into one shared buffer. Tests
 * drive it by writing console commands with Send and read the results back through WaitFor, which
 * polls that buffer, or through Tree. Dispose closes the input and kills the process tree if it
 * has not exited within five seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// The programs share process names and data folders, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One program of the install in build/, started as a user starts it, driven through its console.</summary>
public sealed class Studio : IDisposable
{
    public static readonly string Root = FindRoot();
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    public readonly string Data;

    public Studio(string executable, string data = null, params string[] args)
    {
        // Without a given folder each program gets a fresh empty temp folder; passing another
        // program's Data makes two programs share their files.
        Data = data ?? Directory.CreateTempSubdirectory("studio").FullName;
        var info = new ProcessStartInfo(Path.Combine(Root, "build", executable))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        foreach (string a in args) info.ArgumentList.Add(a);
        info.Environment["STUDIO_DATA"] = Data;
        info.Environment["STUDIO_ASSETS"] = Path.Combine(Root, "Assets");
        process = Process.Start(info);
        // Both handlers run off the test thread and append whole lines to the same buffer, so
        // every read and write holds its lock.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public Studio Send(params string[] commands)
    {
        foreach (string c in commands) process.StandardInput.WriteLine(c);
        process.StandardInput.Flush();
        return this;
    }

    /// <summary>Waits until the output holds the text; fails with the output when it does not come.</summary>
    public string WaitFor(string text, int seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            if (Output.Contains(text)) return Output;
            // After an exit, the short pause lets the last lines reach the buffer before the
            // failure message copies the output.
            if (process.HasExited) { Thread.Sleep(200); break; }
            Thread.Sleep(50);
        }
        Assert.Fail("\"" + text + "\" did not come" + (process.HasExited ? " (exited " + process.ExitCode + ")" : "") + "; output:\n" + Output);
        return null;
    }

    /// <summary>The output of `tree PATH` (the lines after the marker).</summary>
    public string Tree(string path = "")
    {
        // Clicking a made-up name makes the program print "no object at" plus that name, which
        // serves as the end marker of the tree output.
        string id = "mark" + Guid.NewGuid().ToString("N"), mark = "[Console] no object at " + id;
        // Taking the length before sending limits the search to output from this call.
        int start = Output.Length;
        Send("tree " + path, "click " + id);
        WaitFor(mark);
        string all = Output;
        var lines = all.Substring(start, all.IndexOf(mark, start) - start).Split('\n');
        // Lines starting with "[" (logs and console messages) are dropped, leaving only tree
        // lines.
        return string.Join("\n", Array.FindAll(lines, l => !l.StartsWith("[")));
    }

    public bool Exited(int seconds)
    {
        return process.WaitForExit(seconds * 1000);
    }

    /// <summary>Ends the View and Menu programs that a launcher started.</summary>
    public static void StopPrograms()
    {
        foreach (string name in new[] { "FentaRoVirtualView", "FentaRoVirtualMenu" })
            foreach (Process p in Process.GetProcessesByName(name)) { p.Kill(true); p.WaitForExit(5000); }
    }

    public void Dispose()
    {
        try { process.StandardInput.Close(); } catch (IOException) { }
        // Kill(true) also ends any child processes the program started.
        if (!process.WaitForExit(5000)) process.Kill(true);
    }

    static string FindRoot()
    {
        // STUDIO_ROOT wins; otherwise the folders above the test binaries are searched for
        // Studio.slnx.
        if (Environment.GetEnvironmentVariable("STUDIO_ROOT") is string root) return root;
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "Studio.slnx"))) return d.FullName;
        throw new InvalidOperationException("Studio.slnx not found above " + AppContext.BaseDirectory);
    }
}
