/*
 * Tests the updater by invoking its entry point in-process, with an HttpListener posing as the web
 * proxy so that it answers the download instead of a real server. Each run resets the target file
 * to "old", so the assertions can tell whether the updater replaced it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

public class UpdaterTests
{
    static readonly string Target = Path.Combine(AppContext.BaseDirectory, "ZalreZa Launcher.exe");

    // Runs the updater's Main; a listener behind the proxy stands in for the download server.
    static string RunUpdater(byte[] served, int drop = 0)
    {
        File.WriteAllText(Target, "old");
        int requests = 0;
        var server = new HttpListener();
        // Port 8123 must match the proxy address set below; the listener gets every request the
        // updater sends through that proxy.
        server.Prefixes.Add("http://+:8123/");
        server.Start();
        Task.Run(() =>
        {
            while (true)
            {
                var context = server.GetContext();
                // With drop 0 this never fires, because the count starts at 1. With drop 2, the
                // second request announces 9 bytes and is then aborted, so the download is cut
                // short.
                if (++requests == drop) { context.Response.ContentLength64 = 9; context.Response.Abort(); continue; }
                // Requests through a proxy carry the absolute URL in RawUrl, so the full address
                // is compared here.
                bool found = served != null && context.Request.RawUrl == "http://updates.example/@launcher/ZalreZa%20Launcher.exe";
                context.Response.StatusCode = found ? 200 : 404;
                context.Response.Close(found ? served : new byte[0], false);
            }
        });
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8123");
        var output = new StringWriter();
        Console.SetOut(output);
        // Empty input means any console read hits end of input instead of waiting.
        Console.SetIn(new StringReader(""));
        try { Assembly.Load("Launcher_Updater").EntryPoint.Invoke(null, new object[] { new string[0] }); }
        finally { server.Stop(); }
        return output.ToString();
    }

    [Fact]
    public void WaitsForTheLauncherThenDownloadsTheNewOne()
    {
        string launcherPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "ZalreZa Launcher");
        File.Copy("/bin/sleep", launcherPath, true);
        // A copy of sleep, named like the launcher, stays alive for three seconds while the
        // updater runs.
        using var launcher = Process.Start(launcherPath, "3");
        byte[] served = { 77, 90, 0, 255 };
        Assert.Contains("Aktualisierung abgeschlossen...", RunUpdater(served));
        Assert.True(launcher.HasExited);
        Assert.Equal(served, File.ReadAllBytes(Target));
    }

    [Fact]
    public void ReportsAFailureAndKeepsTheOldLauncher()
    {
        Assert.Contains("Verbindung zum Download-Server fehlgeschlagen...", RunUpdater(null));
        Assert.Equal("old", File.ReadAllText(Target));
        Assert.Contains("Aktualisierung fehlgeschlagen...", RunUpdater(new byte[] { 1 }, 2));
        Assert.Equal("old", File.ReadAllText(Target));
    }
}
