// Stand-in for the emulator front end that the game runs as another program: it plays nothing, but speaks the game's side of the protocol – its command line, VRCMD lines on standard input and output, and its picture shared as a Spout sender.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

// Command line: "--<option> <name>" first (the picture is shared as "<option> <name>"), then
// "-L <core>", the content (a file, or a URL), and options; --ttl N (seconds without a TTL line before
// it quits, 6 if not given, 0 for never) and --log-file <path> are read, the others only logged.
// Paths are read with '\' as a separator too. Standard input: one command a line; "RESET" starts the
// content again and "VRCMD TTL" keeps it running. Standard output: "VRCMD PRINT <text>" on start and
// reset, "VRCMD TIME <seconds played>" each second. The log: "process: <id>", "folder: <working
// folder>", "argument: <argument>" for each, then "input: <line>" for each line read, or
// "error: <why>" when it refuses to start.
static class Program
{
    static readonly object gate = new object();
    static readonly Stopwatch played = Stopwatch.StartNew(), sinceTtl = Stopwatch.StartNew();
    static TextWriter log = TextWriter.Null;
    static string senderFile;

    // A Spout sender is a file in this folder, named by the sender's name in lower case: a line
    // "<process id> <width> <height>", then the picture's RGBA pixels.
    static readonly string senders = Path.Combine(Path.GetTempPath(), "spout-senders");

    static int Main(string[] args)
    {
        string core = "", content = null;
        int ttl = 6;
        for (int i = 2; i < args.Length; i++)
        {
            if (args[i] == "-L") core = args[++i];
            else if (args[i] == "--ttl") ttl = int.Parse(args[++i]);
            else if (args[i] == "--log-file") log = OpenLog(Local(args[++i]));
            else if (args[i] == "--oculus-audio" || args[i] == "--appendconfig" || args[i] == "--appendoptions" || args[i] == "--nick" || args[i] == "--port" || args[i] == "--connect") i++;
            else if (!args[i].StartsWith("--")) content = args[i];
        }
        Log("process: " + Environment.ProcessId);
        Log("folder: " + Directory.GetCurrentDirectory());
        foreach (string arg in args) Log("argument: " + arg);

        bool url = content != null && content.Contains("://");
        if (core != "" && !File.Exists(Local(core))) return Fail("core not found: " + core);
        if (content == null || !url && !File.Exists(Local(content))) return Fail("content not found: " + content);
        byte[] bytes = url ? Encoding.UTF8.GetBytes(content) : File.ReadAllBytes(Local(content));
        if (args.Length > 1 && args[0].StartsWith("--")) Share(args[0].TrimStart('-') + " " + args[1], bytes);

        string name = Path.GetFileName(Local(content));
        Say("PRINT " + (core == "" ? "" : Path.GetFileName(Local(core)) + " ") + "loaded " + name);
        new Thread(() =>
        {
            while (true)
            {
                Thread.Sleep(1000);
                lock (gate)
                {
                    if (ttl > 0 && sinceTtl.Elapsed.TotalSeconds > ttl) Quit();
                    Say("TIME " + (int)played.Elapsed.TotalSeconds);
                }
            }
        }) { IsBackground = true }.Start();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            lock (gate)
            {
                Log("input: " + line);
                if (line == "VRCMD TTL") sinceTtl.Restart();
                else if (line == "RESET")
                {
                    played.Restart();
                    Say("PRINT reset " + name);
                }
            }
        }
        return Quit();
    }

    static string Local(string path) => path.Replace('\\', Path.DirectorySeparatorChar);

    static TextWriter OpenLog(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        return TextWriter.Synchronized(new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true });
    }

    static void Log(string text) => log.WriteLine(text);

    static void Say(string text) => Console.WriteLine("VRCMD " + text);

    static int Fail(string message)
    {
        Log("error: " + message);
        Console.Error.WriteLine(message);
        return 1;
    }

    // Shares the content's bytes as the picture: RGBA pixels in rows of 256, at most 240 rows. The
    // files of senders whose process has ended are withdrawn first.
    static void Share(string name, byte[] bytes)
    {
        Directory.CreateDirectory(senders);
        foreach (string file in Directory.GetFiles(senders)) if (!Running(file)) File.Delete(file);

        int width = 256, height = Math.Clamp((bytes.Length + width * 4 - 1) / (width * 4), 1, 240);
        byte[] pixels = new byte[width * height * 4];
        Array.Copy(bytes, pixels, Math.Min(bytes.Length, pixels.Length));
        senderFile = Path.Combine(senders, name.ToLowerInvariant());
        // Written beside the folder and moved in, so that a reader never finds it half written.
        string temporary = senders + "-" + Environment.ProcessId;
        File.WriteAllBytes(temporary, Encoding.ASCII.GetBytes($"{Environment.ProcessId} {width} {height}\n").Concat(pixels).ToArray());
        File.Move(temporary, senderFile, true);
    }

    // Whether the process that shares this sender's file still runs.
    static bool Running(string file)
    {
        try { using (Process process = Process.GetProcessById(int.Parse(File.ReadLines(file).First().Split(' ')[0]))) return !process.HasExited; }
        catch (Exception e) when (e is IOException || e is ArgumentException || e is FormatException || e is InvalidOperationException) { return false; }
    }

    static int Quit()
    {
        if (senderFile != null) File.Delete(senderFile);
        Environment.Exit(0);
        return 0;
    }
}
