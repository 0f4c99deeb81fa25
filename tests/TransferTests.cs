/*
 * End-to-end tests of the blob transfer program, which run it as a separate process through
 * stubs/run.sh, except for the window test, which loads it in-process. Each test writes a CSV of
 * blob path, local path, direction (D or U), size and one more column into a fresh temporary
 * folder. The program prints a code to standard output and writes a result for each row into a
 * sixth column, which Results reads back. Code 3 marks success, 5 a failure and 4 a closed window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class TransferTests
{
    static string Root()
    {
        // Climbs from the test binary's folder until it reaches the folder that holds
        // stubs/run.sh.
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs", "run.sh"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "transfer-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // Starts the built exe the way the README does, through stubs/run.sh.
    static string Run(string data, string csv, string secret = "local-secret", string blobsFrom = null)
    {
        // The seven arguments are passed as one bash command line; tests pass a secret other than
        // the default to make sign-in fail.
        var start = new ProcessStartInfo("bash", string.Join(" ", Path.Combine(Root(), "stubs", "run.sh"),
            "acct", "cont", "local-client", "local-tenant", secret, csv, "ENG"))
        { UseShellExecute = false, RedirectStandardOutput = true };
        // Runs that share this data folder share their blobs, as UploadsEachFile relies on; files
        // under BLOBS_FROM show up as existing blobs, and an empty value is passed when there are
        // none.
        start.EnvironmentVariables["AZURITE_LOCATION"] = data;
        start.EnvironmentVariables["BLOBS_FROM"] = blobsFrom ?? "";
        using (var process = Process.Start(start))
        {
            // Reads all output before waiting, so a full pipe can't stall the child before it
            // exits.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }
    }

    static string Csv(string dir, params string[] rows)
    {
        var csv = Path.Combine(dir, "list.csv");
        // The header is the first line, which Results skips; each row has five columns until the
        // program adds its result.
        File.WriteAllLines(csv, new[] { "blob,local,dir,size,x" }.Concat(rows));
        return csv;
    }

    static string[] Results(string csv) => File.ReadAllLines(csv).Skip(1).Select(l => l.Split(',')[5]).ToArray();

    [Fact]
    public void DownloadsEachBlob()
    {
        var dir = TempDir();
        var blobs = Path.Combine(dir, "blobs", "in");
        Directory.CreateDirectory(blobs);
        // Each file gets a different byte pattern, so a swapped or truncated download fails the
        // byte comparison.
        File.WriteAllBytes(Path.Combine(blobs, "a.bin"), Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
        File.WriteAllBytes(Path.Combine(blobs, "b.bin"), Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray());
        var local = Path.Combine(dir, "local");
        var csv = Csv(dir, "/in/a.bin," + local + ",D,x,y", "/in/b.bin," + local + ",D,x,y");

        // Blob /in/a.bin lands at local/in/a.bin, keeping the blob's folder path under the local
        // folder.
        Assert.Equal("3", Run(Path.Combine(dir, "data"), csv, blobsFrom: Path.Combine(dir, "blobs")));

        Assert.Equal(new[] { "3", "3" }, Results(csv));
        foreach (var name in new[] { "a.bin", "b.bin" })
            Assert.Equal(File.ReadAllBytes(Path.Combine(blobs, name)), File.ReadAllBytes(Path.Combine(local, "in", name)));
    }

    [Fact]
    public void UploadsEachFile()
    {
        var dir = TempDir();
        var file = Path.Combine(dir, "up.bin");
        File.WriteAllBytes(file, Enumerable.Range(0, 70000).Select(i => (byte)(i * 3)).ToArray());
        var data = Path.Combine(dir, "data");
        // The same file goes up under two blob names; a later Run on the same data folder reads
        // one back to prove the upload was kept.
        var csv = Csv(dir, "/up/one.bin," + file + ",U,70000,y", "/up/two.bin," + file + ",U,70000,y");

        Assert.Equal("3", Run(data, csv));
        Assert.Equal(new[] { "3", "3" }, Results(csv));

        var back = Path.Combine(dir, "back");
        var check = Csv(dir, "/up/one.bin," + back + ",D,x,y", "/up/two.bin," + back + ",D,x,y");
        Assert.Equal("3", Run(data, check));
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(back, "up", "two.bin")));
    }

    [Fact]
    public void FailuresGiveFive()
    {
        var dir = TempDir();
        var data = Path.Combine(dir, "data");
        // The blob doesn't exist, and afterwards the CSV still has only the header and one row, so
        // a failure adds no line.
        var missing = Csv(dir, "/in/missing.bin," + dir + ",D,x,y");
        Assert.Equal("5", Run(data, missing));
        Assert.Equal(2, File.ReadAllLines(missing).Length);

        // A failed row is written back once, with 5.
        var blobs = Path.Combine(dir, "blobs", "in");
        Directory.CreateDirectory(blobs);
        File.WriteAllBytes(Path.Combine(blobs, "a.bin"), new byte[100]);
        // The local path is the CSV file itself, an existing file rather than a folder, so saving
        // the blob fails.
        var download = Csv(dir, "/in/a.bin," + Path.Combine(dir, "list.csv") + ",D,x,y");
        Assert.Equal("5", Run(data, download, blobsFrom: Path.Combine(dir, "blobs")));
        Assert.Equal(new[] { "5" }, Results(download));

        // A size that isn't a number makes the upload row fail.
        var csv = Csv(dir, "/up/bad.bin," + Path.Combine(dir, "list.csv") + ",U,not-a-number,y");
        Assert.Equal("5", Run(data, csv));
        Assert.Equal(new[] { "5" }, Results(csv));

        var upload = Csv(dir, "/up/secret.bin," + Path.Combine(dir, "list.csv") + ",U,100,y");
        // Only the secret differs from a normal run, so sign-in fails and the row gets 5.
        Assert.Equal("5", Run(data, upload, secret: "wrong-secret"));
        Assert.Equal(new[] { "5" }, Results(upload));
    }

    [Fact]
    public void ClosingTheWindowGivesFour()
    {
        // Port 0 lets the OS pick a free port; the listener accepts a connection but never
        // replies, so sign-in hangs.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var port = ((IPEndPoint)silent.LocalEndpoint).Port;
        var dir = TempDir();
        var csv = Csv(dir, "/in/a.bin," + dir + ",D,x,y");
        var output = new StringWriter();
        var console = Console.Out;
        // Points both sign-in and blob traffic at the silent listener; these settings apply to the
        // whole process, so finally clears them.
        Environment.SetEnvironmentVariable("AZURE_AUTHORITY_HOST", "https://127.0.0.1:" + port);
        Environment.SetEnvironmentVariable("AZURE_BLOB_ENDPOINT", "https://127.0.0.1:" + port + "/acct");
        try
        {
            Console.SetOut(output);
            // Windows Forms needs an STA thread, and running in-process lets the test reach the
            // form through Application.OpenForms.
            var ui = new Thread(() => Assembly.Load("AzureBlobTransfer").EntryPoint.Invoke(null, new object[] {
                new[] { "acct", "cont", "local-client", "local-tenant", "local-secret", csv, "ENG" } }));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // The transfer now waits on a sign-in that never answers, as the user closes the window.
            var accepted = silent.AcceptTcpClient();
            // Close has to run on the thread that owns the form, hence Invoke.
            var form = Application.OpenForms[0];
            form.Invoke(new Action(form.Close));
            // The entry point gets 10 seconds to return after the window closes.
            Assert.True(ui.Join(10000));
            accepted.Close();
        }
        finally
        {
            Console.SetOut(console);
            silent.Stop();
            Environment.SetEnvironmentVariable("AZURE_AUTHORITY_HOST", null);
            Environment.SetEnvironmentVariable("AZURE_BLOB_ENDPOINT", null);
        }
        // The code is read from the captured console output, since no child process is involved
        // here.
        Assert.Equal("4", output.ToString().Trim());
    }
}
