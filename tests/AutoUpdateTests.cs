/*
 * Exercises the updater form's non-public steps through reflection, each test working in its own
 * temp folder with install, server and download subfolders. The constructor points the form's
 * folder and start.ini fields into that tree, starts a loopback HttpListener whose thread serves
 * the server subfolder, and writes an executable script as the main program. Before any download
 * step, tests write start.ini and then call ReadINIFile, prepareNetwork and getUpdateStatus in
 * that order. Results are read from files: the copied updates, the version line of start.ini and
 * the started.txt the script leaves. Dispose closes the listener, which ends the serving thread,
 * and closes the log before deleting the tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using AutoSmartUpdater;
using Xunit;

// Drives the steps of the updater form in the order the program calls them, against an
// update server on 127.0.0.1 that serves a temp folder. No step here reaches a MessageBox.
public class AutoUpdateTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the GUID gives each test its own folder tree
    /// and no test sees another's files.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "AutoUpdateTests", Guid.NewGuid().ToString("N"));
    readonly string install, server, download, address;
    readonly HttpListener listener = new HttpListener();
    readonly AutoUpdate form = new AutoUpdate(new string[0]);

    public AutoUpdateTests()
    {
        install = Directory.CreateDirectory(Path.Combine(root, "install")).FullName;
        server = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
        download = Directory.CreateDirectory(Path.Combine(root, "download")).FullName;

        // Binding port 0 lets the OS pick a free port; the listener is stopped again so
        // HttpListener can take that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        // HttpListener prefixes must end in a slash, which this address does.
        listener.Prefixes.Add(address);
        listener.Start();
        // The thread is a background thread, so while it is blocked in GetContext it cannot keep
        // the test process alive.
        new Thread(Serve) { IsBackground = true }.Start();

        // These fields are set before any step is called, so the log, start.ini and downloads all
        // land in the temp folders.
        Set("destDirectory", install);
        Set("INIT_FILE", Path.Combine(install, "start.ini"));
        Set("dnldDirectory", download);

        // the main program: a script that leaves a mark when it is started
        File.WriteAllText(Path.Combine(install, "main.exe"), "#!/bin/sh\npwd > \"$(dirname \"$0\")/started.txt\"\n");
        // The script needs the execute bit to be started as a process, and WaitForExit ensures
        // chmod has finished before any test runs.
        Process.Start("chmod", "+x " + Path.Combine(install, "main.exe")).WaitForExit();
    }

    public void Dispose()
    {
        listener.Close();
        // Closing the log first releases its handle in the install folder so the delete can
        // succeed; a failed delete is ignored.
        Call("CloseLogFile", false);
        try { Directory.Delete(root, true); } catch { }
    }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            // Closing the listener in Dispose makes GetContext throw, which ends this loop.
            try { context = listener.GetContext(); } catch { return; }
            // The URL path maps onto the server folder, so /help/help.html becomes
            // server/help/help.html.
            string file = Path.Combine(server, context.Request.Url.AbsolutePath.TrimStart('/'));
            if (file.EndsWith("stalled.txt"))
            {
                // a download that starts and never finishes
                context.Response.ContentLength64 = 10;
                // Ten bytes are promised and one is sent, and the response is never closed, so the
                // client keeps waiting for the rest.
                context.Response.OutputStream.Write(new byte[1], 0, 1);
                continue;
            }
            if (File.Exists(file))
            {
                byte[] data = File.ReadAllBytes(file);
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            else
                context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    FieldInfo Field(string name) => typeof(AutoUpdate).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
    void Set(string name, object value) => Field(name).SetValue(form, value);
    /// <summary>
    /// Methods are looked up by name alone, so a name with overloads would make GetMethod throw,
    /// and exceptions from a step arrive wrapped in TargetInvocationException.
    /// </summary>
    object Call(string name, params object[] args) =>
        typeof(AutoUpdate).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(form, args);

    void Serves(string file, string text)
    {
        // Creates the subfolders that nested paths such as help/help.html need.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(server, file)));
        File.WriteAllText(Path.Combine(server, file), text);
    }

    /// <summary>
    /// The lines go in this order: server address, list file name, main program, installed version.
    /// The update test reads the version back as index 3.
    /// </summary>
    void WriteStartIni(string installedVersion) =>
        File.WriteAllLines(Path.Combine(install, "start.ini"), new[] { address, "update.txt", "main.exe", installedVersion });

    // start.ini, then the steps of AutoUpdate_Load up to the version check
    string Check(string installedVersion)
    {
        WriteStartIni(installedVersion);
        Call("ReadINIFile", false);
        Call("prepareNetwork");
        // The status enum value comes back by name, such as _GOTO_DOWNLOAD.
        return Call("getUpdateStatus").ToString();
    }

    bool MainProgramStarted()
    {
        // Polls up to 50 times at 100 ms, which gives the main program about 5 s to write
        // started.txt.
        for (int i = 0; i < 50 && !File.Exists(Path.Combine(install, "started.txt")); i++)
            Thread.Sleep(100);
        return File.Exists(Path.Combine(install, "started.txt"));
    }

    /// <summary>
    /// Written by the download thread; tests read it only after Join returns, which makes the write
    /// visible.
    /// </summary>
    string downloadResult;

    // the download runs on a thread of its own, as the program's download thread does
    Thread StartDownload(params string[] files)
    {
        // The list is set before the thread starts, and DownloadUpdateFile is given the file
        // count, which is 1 for a single file.
        Set("m_downloadFileList", new System.Collections.Generic.List<string>(files));
        Thread downloadThread = new Thread(() => downloadResult = Call("DownloadUpdateFile", files.Length).ToString());
        downloadThread.Start();
        return downloadThread;
    }

    [Fact]
    public void WithoutStartIniTheLogAndStartIniWithDefaultsAreWritten()
    {
        Call("CreateLogFile");
        // No start.ini exists yet, so ReadINIFile writes one holding the four default lines that
        // the assert compares.
        Call("ReadINIFile", false);

        Assert.True(File.Exists(Path.Combine(install, "updateLog.txt")));
        Assert.Equal(new[] { "http://download.example/app40/44/", "update.txt", "KWAH4.exe", "4.3.0.0" },
                     File.ReadAllLines(Path.Combine(install, "start.ini")));
    }

    [Fact]
    public void LoadWithTheNewestVersionInstalledStartsTheMainProgram()
    {
        Serves("update.txt", "4.4.0.0\nreadme.txt\n");
        WriteStartIni("4.4.0.0");

        // Runs the whole load path; with the installed and served versions equal, only the start
        // of the main program is checked.
        Call("AutoUpdate_Load", form, EventArgs.Empty);

        Assert.True(MainProgramStarted());
    }

    [Theory]
    [InlineData("unknown", true, "_ERROR")]
    [InlineData("4.3.0.0", false, "_INFO_SERVER")]
    public void VersionCheckWithoutAnInstalledVersionOrAList(string installedVersion, bool listServed, string expected)
    {
        // The data expects _ERROR when the installed version is "unknown" and a list is served,
        // and _INFO_SERVER when no list is served.
        if (listServed)
            Serves("update.txt", "4.4.0.0\nreadme.txt\n");

        Assert.Equal(expected, Check(installedVersion));
    }

    [Fact]
    public void UpdateCopiesTheFilesWritesTheVersionStartsTheMainProgramAndCleansUp()
    {
        Serves("update.txt", "4.4.0.0\nreadme.txt\nhelp/help.html\n");
        Serves("readme.txt", "new readme");
        Serves("help/help.html", "new help");
        Assert.Equal("_GOTO_DOWNLOAD", Check("4.3.0.0"));

        Thread downloadThread = new Thread(() => Call("DownLoadAndCopyToProgramDirectories"));
        // The thread is stored in _downloadThread before it starts, so the step runs with that
        // field already set.
        Set("_downloadThread", downloadThread);
        downloadThread.Start();
        Assert.True(downloadThread.Join(30000));

        Assert.Equal("new readme", File.ReadAllText(Path.Combine(install, "readme.txt")));
        Assert.Equal("new help", File.ReadAllText(Path.Combine(install, "help", "help.html")));
        Assert.Equal("4.4.0.0", File.ReadAllLines(Path.Combine(install, "start.ini"))[3]);
        Assert.True(MainProgramStarted());
        // The downloaded copies must be gone once the update has finished.
        Assert.Empty(Directory.GetFiles(download, "*", SearchOption.AllDirectories));
    }

    static void WriteAssembly(string folder, string file, Version version)
    {
        AssemblyName name = new AssemblyName(Path.GetFileNameWithoutExtension(file)) { Version = version };
        // Save access with a folder lets the assembly be written into the install folder, and the
        // version resource gives the file a version that can be read from it.
        AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
        builder.DefineDynamicModule(name.Name, file);
        builder.DefineVersionInfoResource();
        builder.Save(file);
    }

    [Fact]
    public void ANewerUpdaterReplacesTheRunningOneAndAnOlderOneIsDeleted()
    {
        // The version of the running entry assembly is the baseline that the staged
        // _AutoUpdater.exe is compared against.
        Version running = Assembly.GetEntryAssembly().GetName().Version;
        string updater = Path.Combine(install, "AutoUpdater.exe");
        File.Copy(typeof(AutoUpdate).Assembly.Location, updater);

        WriteAssembly(install, "_AutoUpdater.exe", new Version(running.Major, running.Minor));
        Call("updateAutoUpdater");
        Assert.False(File.Exists(Path.Combine(install, "_AutoUpdater.exe")));
        Assert.False(File.Exists(Path.Combine(install, "AutoUpdater.old")));

        WriteAssembly(install, "_AutoUpdater.exe", new Version(running.Major + 1, 0));
        byte[] newer = File.ReadAllBytes(Path.Combine(install, "_AutoUpdater.exe"));
        Call("updateAutoUpdater");
        Assert.Equal(newer, File.ReadAllBytes(updater));
        Assert.True(File.Exists(Path.Combine(install, "AutoUpdater.old")));
        Assert.False(File.Exists(Path.Combine(install, "_AutoUpdater.exe")));
    }

    [Theory]
    [InlineData("missing.txt", "_FAIL")]
    [InlineData("stalled.txt", "_TIMEOUT")]
    public void AFileTheServerLacksFailsAndADownloadThatDoesNotFinishTimesOut(string file, string expected)
    {
        // The check writes start.ini and prepares the network before the download step runs.
        Check("4.3.0.0");

        // The 15 s join bounds how long the stalled download may take to report a timeout.
        Assert.True(StartDownload(file).Join(15000));
        Assert.Equal(expected, downloadResult);
    }

    [Fact]
    public void CancelOnTheDownloadScreenStopsTheDownload()
    {
        Check("4.3.0.0");
        // The mode enum is reached through the field's type; the download screen is set so that OK
        // acts on the running download.
        Call("displayFormAs", Enum.Parse(Field("_fmode").FieldType, "_DOWNLOAD"));
        Thread downloadThread = StartDownload("stalled.txt");
        // Gives the download a second to get under way before the click.
        Thread.Sleep(1000);

        Call("BtnOK_Click", form, EventArgs.Empty);

        Assert.True(downloadThread.Join(3000));
        Assert.Equal("_STOPPED", downloadResult);
    }

    [Fact]
    public void VersionNoticeIsFetchedIntoTheInstallationFolderWhereTheServerHasIt()
    {
        Check("4.3.0.0");
        // No version.html is served yet, so the fetch reports false.
        Assert.False((bool)Call("downloadVersionNotice"));

        Serves("version.html", "<p>4.4.0.0</p>");
        Assert.True((bool)Call("downloadVersionNotice"));
        Assert.Equal("<p>4.4.0.0</p>", File.ReadAllText(Path.Combine(install, "version.html")));
    }

    [Fact]
    public void OkOnTheCompleteScreenStartsTheMainProgram()
    {
        Check("4.3.0.0");
        // The mode is set straight to the complete screen without running a download.
        Set("_fmode", Enum.Parse(Field("_fmode").FieldType, "_COMPLETE"));

        Call("BtnOK_Click", form, EventArgs.Empty);

        Assert.True(MainProgramStarted());
    }

    [Fact]
    public void KillDownloadThreadAbortsALiveDownloadFromTheFormsThread()
    {
        // This thread would sleep 60 s, so ending within the 3 s join shows that
        // killDownloadThread stopped it rather than waited for it.
        Thread downloadThread = new Thread(() => Thread.Sleep(60000));
        Set("_downloadThread", downloadThread);
        downloadThread.Start();

        Call("killDownloadThread");

        Assert.True(downloadThread.Join(3000));
    }
}
