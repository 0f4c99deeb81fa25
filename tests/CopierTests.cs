/*
 * Runs the Copier program in-process through its entry point and checks what it does with its
 * arguments: a process name, then a file name, a source folder, a target folder and an optional
 * program to start. Each test works in fresh temporary folders and uses process names built from
 * new GUIDs, so runs don't collide. NoProcess supplies a name meant to match no running process,
 * for tests that are only about copying.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

public class CopierTests
{
    /// <summary>
    /// Calls the entry point synchronously, so the assertions after each call run only once Main
    /// has returned.
    /// </summary>
    static void RunCopier(params string[] args) =>
        Assembly.Load("Copier").EntryPoint.Invoke(null, new object[] { args });

    static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "copier-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static string NoProcess() => "np" + Guid.NewGuid().ToString("N").Substring(0, 10);

    [Fact]
    public void EndsTheNamedProcessAfterWaiting()
    {
        var name = "cp" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var program = Path.Combine(TempDir(), name);
        // The copy of /bin/sleep carries the random name, so the copier can find this one process
        // by its name alone.
        File.Copy("/bin/sleep", program);
        Process.Start("chmod", "+x " + program).WaitForExit();
        var sleeper = Process.Start(program, "60");
        var clock = Stopwatch.StartNew();

        RunCopier(name);

        Assert.True(sleeper.WaitForExit(5000));
        // The sleeper runs for 60 seconds unless ended, so an exit between 5 and 30 seconds in
        // shows that the copier waited first and then ended it.
        Assert.InRange(clock.Elapsed.TotalSeconds, 5, 30);
    }

    [Fact]
    public void CopiesIntoANewTargetFolderAndReplacesAnExistingFile()
    {
        var source = TempDir();
        var target = Path.Combine(TempDir(), "new", "target");
        File.WriteAllText(Path.Combine(source, "file.txt"), "first");
        // The target's parent folders don't exist yet, and the second run checks that an existing
        // file is overwritten.
        RunCopier(NoProcess(), "file.txt", source, target);
        Assert.Equal("first", File.ReadAllText(Path.Combine(target, "file.txt")));

        File.WriteAllText(Path.Combine(source, "file.txt"), "second");
        RunCopier(NoProcess(), "file.txt", source, target);
        Assert.Equal("second", File.ReadAllText(Path.Combine(target, "file.txt")));
    }

    [Fact]
    public void MissingSourceFolderSkipsTheCopy()
    {
        var target = Path.Combine(TempDir(), "target");
        RunCopier(NoProcess(), "file.txt", Path.Combine(TempDir(), "missing"), target);
        Assert.False(Directory.Exists(target));
    }

    [Fact]
    public void StartsTheProgramWithStartUpgrade()
    {
        var dir = TempDir();
        var output = Path.Combine(dir, "args.txt");
        var script = Path.Combine(dir, "upgrade.sh");
        File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + output + "\n");
        Process.Start("chmod", "+x " + script).WaitForExit();
        File.WriteAllText(Path.Combine(dir, "file.txt"), "data");

        RunCopier(NoProcess(), "file.txt", dir, Path.Combine(dir, "out"), script);

        // Polls up to 100 times at 100 ms, about 10 seconds, because the started script is not
        // awaited; the extra 200 ms lets its write finish.
        for (int i = 0; i < 100 && !File.Exists(output); i++) Thread.Sleep(100);
        Thread.Sleep(200);
        Assert.Equal("/startupgrade", File.ReadAllText(output).Trim());
        Assert.True(File.Exists(Path.Combine(dir, "out", "file.txt")));
    }
}
