/*
 * Each test gets a fresh temporary tree holding a copied program and a server folder, plus its own
 * Xvfb. The display number of that Xvfb is passed to every later child through DISPLAY.
 * StartProgram can write the served version and changelog, start the stub server, log its stderr
 * lines as requests and wait until port 443 accepts. It then launches the program under mono and
 * waits for its main window. Tests poll windows, the request log or files through WaitFor. Dispose
 * kills every started process, newest first, and deletes the tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GHUpdater;
using Xunit;

// The built GHUpdater.exe, run from a temporary folder as the README starts it, on an Xvfb display of its own,
// against stubs/updateserver serving a folder that the test lays out. One class, so port 443 is used in turn.
public class ProgramTests : IDisposable
{
    /// <summary>
    /// Served as CHANGELOG and later compared verbatim with the text copied out of the ChangeLog
    /// window.
    /// </summary>
    const string Changelog = "Version 1.0.1\n- Fixed the updater.\n";
    /// <summary>
    /// Four levels up from the test output folder, expected to be the repository root holding src
    /// and stubs.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly List<Process> processes = new List<Process>();
    /// <summary>
    /// Filled by the server's stderr reader thread and counted on the test thread, so every access
    /// locks the list.
    /// </summary>
    readonly List<string> requests = new List<string>();
    readonly string display;

    public ProgramTests()
    {
        Directory.CreateDirectory(dir + "/program");
        Directory.CreateDirectory(dir + "/server/updatertesting/main");
        File.Copy(typeof(App).Assembly.Location, dir + "/program/GHUpdater.exe");
        // With -displayfd 1, Xvfb picks a free display and writes its number to stdout. That
        // number is read before any other process starts, because Start copies display into each
        // child's environment.
        display = ":" + Start("Xvfb", "-displayfd 1 -noreset").StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        // Reversed so processes stop in the opposite order to their start: program, then server,
        // then Xvfb.
        processes.Reverse();
        foreach (var process in processes)
        {
            // An InvalidOperationException from a process that is already gone is ignored, so the
            // rest are still stopped and the folder deleted.
            try { process.Kill(); process.WaitForExit(); } catch (InvalidOperationException) { }
        }
        Directory.Delete(dir, true);
    }

    Process Start(string file, string arguments, string folder = "")
    {
        // The working directory is the temp root plus folder, so relative paths in arguments, such
        // as the build output or the mkfifo target, resolve inside it.
        var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir + folder };
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        info.EnvironmentVariables["DISPLAY"] = display;
        processes.Add(Process.Start(info));
        return processes.Last();
    }

    string Run(string file, string arguments)
    {
        var process = Start(file, arguments);
        // Output is read to the end before waiting for exit.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    static void WaitFor(Func<bool> condition, string what)
    {
        // Polls every 100 ms, up to 600 times (about a minute), then checks once more so the
        // assertion reports the final state.
        for (int i = 0; i < 600 && !condition(); i++) Thread.Sleep(100);
        Assert.True(condition(), "timed out waiting for " + what);
    }

    /// <summary>
    /// The title is matched with its quotes, so "Form1" does not match a window titled Form10.
    /// </summary>
    bool HasWindow(string title) => Run("xwininfo", "-root -tree").Contains("\"" + title + "\"");

    int Requests(string path)
    {
        // Null lines arrive when the stream closes. The GET prefix anchors the path, so a request
        // for raw/main/GHUpdater.exe is not counted as main/....
        lock (requests) return requests.Count(line => line != null && line.Contains("GET /updatertesting/" + path));
    }

    Process StartProgram(string servedVersion, string folder = "/program")
    {
        // With null no server is started, leaving nothing listening on port 443.
        if (servedVersion != null)
        {
            File.WriteAllText(dir + "/server/updatertesting/main/CURRENTVERSION", servedVersion);
            File.WriteAllText(dir + "/server/updatertesting/main/CHANGELOG", Changelog);
            var server = Start(Root + "/stubs/updateserver", "server");
            server.ErrorDataReceived += (sender, e) => { lock (requests) requests.Add(e.Data); };
            server.BeginErrorReadLine();
            WaitFor(() => { try { new TcpClient("127.0.0.1", 443).Close(); return true; } catch (SocketException) { return false; } }, "the update server");
        }
        var program = Start("mono", dir + "/program/GHUpdater.exe", folder);
        WaitFor(() => HasWindow("Form1"), "the window Form1");
        return program;
    }

    [Fact]
    public void StartsAndReportsAnUnreachableServer()
    {
        // Kept to show that a failed check leaves the executable byte for byte unchanged.
        byte[] original = File.ReadAllBytes(dir + "/program/GHUpdater.exe");
        StartProgram(null);
        WaitFor(() => HasWindow("Error"), "the error window");
        Assert.Equal(original, File.ReadAllBytes(dir + "/program/GHUpdater.exe"));
    }

    [Fact]
    public void KeepsRunningWhenTheServerHoldsTheSameVersion()
    {
        var program = StartProgram("1.0.0");
        // Three checks show the check repeats. With an equal version the binary must never be
        // requested.
        WaitFor(() => Requests("main/CURRENTVERSION") >= 3, "three update checks");
        Assert.Equal(0, Requests("raw/main/GHUpdater.exe"));
        Assert.False(program.HasExited || HasWindow("Error"));
    }

    [Fact]
    public void UpdatesToTheHigherServedVersionAndRestartsOnce()
    {
        // Builds the same sources as version 1.0.1 straight into the served raw/main folder.
        Run("dotnet", "build \"" + Root + "/src\" -p:Version=1.0.1 --disable-build-servers -o server/updatertesting/raw/main");
        StartProgram("1.0.1", ""); // from another folder, as a shortcut starts it
        WaitFor(() => HasWindow("ChangeLog"), "the changelog after the restart");
        // The restarted copy must remove Old.exe, carry version 1.0.1 and reset config.ini beside
        // the executable, although it was started from the temp root.
        WaitFor(() => !File.Exists(dir + "/program/Old.exe"), "Old.exe to be deleted");
        Assert.Equal(new Version(1, 0, 1, 0), AssemblyName.GetAssemblyName(dir + "/program/GHUpdater.exe").Version);
        Assert.Equal("isJustUpdated=false", File.ReadAllText(dir + "/program/config.ini").Trim());
        int checks = Requests("main/CURRENTVERSION");
        WaitFor(() => Requests("main/CURRENTVERSION") >= checks + 3, "three more update checks");
        // Checks against the now equal version must not download the binary a second time.
        Assert.Equal(1, Requests("raw/main/GHUpdater.exe"));
    }

    [Fact]
    public void ChecksNoMoreWhileTheUpdateDownloads()
    {
        Directory.CreateDirectory(dir + "/server/updatertesting/raw/main");
        // A named pipe with no writer never delivers data, so the download stays open.
        Run("mkfifo", "server/updatertesting/raw/main/GHUpdater.exe"); // a download that does not end
        StartProgram("1.0.1");
        WaitFor(() => Requests("main/CURRENTVERSION") >= 1, "the update check");
        // Three seconds without a second CURRENTVERSION request shows checks pause while the
        // download is pending.
        Thread.Sleep(3000);
        Assert.Equal(1, Requests("main/CURRENTVERSION"));
    }

    [Fact]
    public void Button1ShowsTheServedChangelog()
    {
        StartProgram("1.0.0");
        // Clicks at 5,5 inside the X window named exactly button1.
        Run("xdotool", "search --name ^button1$ mousemove --window %1 5 5 click 1");
        WaitFor(() => HasWindow("ChangeLog"), "the window ChangeLog");
        // Clicks into the text box, selects all of it and copies it, so xclip can read the exact
        // text back.
        Run("xdotool", "search --name ^ChangeLog$ mousemove --window %1 50 50 click 1 key ctrl+Home ctrl+shift+End ctrl+c");
        WaitFor(() => Run("xclip", "-o -selection clipboard") == Changelog, "the changelog text");
    }
}
