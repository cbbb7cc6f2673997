/*
 * End-to-end xUnit tests that run the built program under mono in a fresh temporary folder and
 * require its console output to equal the MailboxDetails.txt it writes there. The program's path,
 * and the EWS server and its certificate for the attachment test, come from AssemblyMetadata
 * attributes of the test assembly. The attachment test starts that server on a free local port,
 * waits until it accepts connections, runs the program against it and kills it afterwards.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

public class ReportTests
{
    const string Server = "-mbservername=EXCH01";

    /// <summary>
    /// Single: each key must be defined exactly once on the test assembly, or this throws.
    /// </summary>
    static string Metadata(string key) =>
        typeof(ReportTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;

    /// <summary>Runs the program under mono in a new working folder; returns its console and its MailboxDetails.txt.</summary>
    static (string Console, string File) Run(params string[] args)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("mono") { WorkingDirectory = folder, RedirectStandardOutput = true };
        start.ArgumentList.Add(Metadata("Program"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        // A fixed zone keeps local-time conversions the same on every machine, so the expected
        // timestamps hold anywhere.
        start.Environment["TZ"] = "Australia/Sydney";
        using Process process = Process.Start(start);
        // Output is read to the end before WaitForExit, so a full pipe buffer cannot stall the
        // child process.
        string console = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        string file = Path.Combine(folder, "MailboxDetails.txt");
        // Null when the program wrote no file, which then fails the tests that compare it with the
        // console.
        string details = File.Exists(file) ? File.ReadAllText(file) : null;
        Directory.Delete(folder, true);
        return (console, details);
    }

    [Theory]
    [InlineData]
    [InlineData("-?")]
    public void UsageIsPrintedWithoutArgumentsOrForHelp(params string[] args)
    {
        string console = Run(args).Console;
        Assert.StartsWith("usage:", console);
        Assert.Contains(" -mbservername=", console);
    }

    [Theory]
    [InlineData(Server, "-privatestores")]
    [InlineData(Server, "-privatestores", "-mailbox")]
    public void MissingSwitchOrCasServerIsRejectedWithoutWalking(params string[] args)
    {
        Assert.Equal("*** Invalid arguments ***", Run(args).Console.Trim());
    }

    [Fact]
    public void ReportHasOneRecordPerMailboxOfTheServer()
    {
        var (console, file) = Run(Server, "-privatestores", "-mailbox", "-noattachments");
        Assert.Equal(console, file);
        string[] lines = console.TrimEnd().Split('\n');
        // Records are compared after ordering, so the order in which mailboxes are walked does not
        // matter.
        Assert.Equal(new[]
        {
            "UserName|alice|StorageGroupName|First Storage Group|StoreName|Mailbox Database|LastLogonTime|1796117400|MailboxSize|20480|Count|3",
            "UserName|bob|StorageGroupName|First Storage Group|StoreName|Mailbox Database|LastLogonTime|1796233510|MailboxSize|8192|Count|1",
            "UserName|carol|StorageGroupName|First Storage Group|StoreName|Executives|LastLogonTime|0|MailboxSize|4096|Count|2",
            "UserName|dave|StorageGroupName|Second Storage Group|StoreName|Archive|LastLogonTime|0|MailboxSize|0|Count|0",
        }, lines.Where(line => line.StartsWith("UserName|")).Order());
        Assert.Equal(4, lines.Count(line => line == "EndMailbox***"));
        Assert.Equal("EndData***", lines[^1]);
    }

    [Fact]
    public void UnknownServerPrintsTheExceptionToConsoleAndFile()
    {
        var (console, file) = Run("-mbservername=NOSUCHSERVER", "-privatestores", "-mailbox", "-noattachments");
        Assert.StartsWith("Exception while calling GetExchangeServer ::", console);
        Assert.Contains("NOSUCHSERVER", console);
        Assert.Equal(console, file);
    }

    [Fact]
    public void AttachmentsOfEachItemAreListedThroughTheEwsStandIn()
    {
        // Binding to port 0 takes a free port from the system; stopping the listener frees it for
        // the server to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string certificate = Metadata("Certificate");
        var start = new ProcessStartInfo("dotnet", [Metadata("ExchangeServer"), port.ToString(), certificate + ".crt", certificate + ".key"])
            { RedirectStandardOutput = true };
        using Process server = Process.Start(start);
        try
        {
            // Polls up to 101 times with 100 ms between tries, about ten seconds, until the server
            // accepts a connection; once tries reaches 100 the filter no longer matches and the
            // SocketException fails the test.
            for (int tries = 0; ; tries++)
            {
                try { using var client = new TcpClient("localhost", port); break; }
                catch (SocketException) when (tries < 100) { Thread.Sleep(100); }
            }
            var (console, file) = Run(Server, "-casservername=localhost:" + port, "-privatestores", "-mailbox");
            Assert.Equal(console, file);
            List<string> lines = console.Split('\n').ToList();
            // The eight lines after alice's record: a folder whose items could not be fetched,
            // then each message's deletion date followed by its attachments and their sizes, then
            // the end marker.
            Assert.Equal(new[]
            {
                "ERROR *** Failed to get items of folder",
                "MsgDelDate|1796026500", "FileName|report.txt|Size|21", "FileName|Fwd: minutes|Size|73",
                "MsgDelDate|1795860000", "FileName|plan.txt|Size|9", "", "EndMailbox***",
            }, lines.SkipWhile(line => !line.StartsWith("UserName|alice|")).Skip(1).Take(8));
            Assert.Equal(new[] { "", "EndMailbox***" }, lines.SkipWhile(line => !line.StartsWith("UserName|bob|")).Skip(1).Take(2));
        }
        finally
        {
            // Killed in finally so the server does not outlive a failed assertion.
            server.Kill();
        }
    }
}
