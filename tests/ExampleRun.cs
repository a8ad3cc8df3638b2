/*
 * Starts the example program with dotnet in a new temporary save folder or a given one, feeds it
 * typed commands on standard input and returns what it printed.
 */
using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the example program on typed commands, in its own process and save folder, as a player
/// would, and returns everything it printed.
/// </summary>
static class ExampleRun
{
    public static string NewSaveDir()
    {
        // A new GUID per call, so each run starts in an empty folder.
        string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Play(params string[] commands)
    {
        return PlayIn(NewSaveDir(), commands);
    }

    public static string PlayIn(string saveDir, params string[] commands)
    {
        string dll = Path.Combine(AppContext.BaseDirectory, "Example.dll");
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = saveDir,
        };
        start.ArgumentList.Add(dll);
        start.ArgumentList.Add(saveDir);
        using Process process = Process.Start(start);
        // Both streams are read asynchronously before any input is written, so neither pipe can
        // fill up and stall the program.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.WriteLine(string.Join("\n", commands));
        // Every script ends with quit, so the program exits by itself.
        process.StandardInput.WriteLine("quit");
        process.StandardInput.Close();
        // After four minutes the whole process tree is killed, and whatever was printed is still
        // returned.
        if (!process.WaitForExit(240000))
        {
            process.Kill(true);
        }
        // All of standard output comes first, then standard error; the two are not interleaved.
        return output.Result + error.Result;
    }
}
