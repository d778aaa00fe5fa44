/*
 * Tests session state, persistent storage, the JSON serializer, the debug logger and the version
 * check through their public calls. Results are checked in the platform's session-state dictionary
 * and in trace output. LogLines collects trace lines so a test can wait for a logged message.
 * Serve starts a one-shot HTTP server on the loopback address so the version check has something
 * to fetch. The version tests first remove the cached version from session state, because the
 * tests expect GetVersion to read that cache before the manifest.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Phone.Shell;
using NorthernLights;
using Xunit;

// The parts keep their state in statics (session state, the logger's listeners, the current directory).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plain object with two public properties, used as the value to store, serialize and protect.
/// </summary>
public class Item
{
    public string Name { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// Adds itself to the trace listeners when constructed and removes itself on dispose, so each
/// instance must be disposed or later tests keep feeding it. Only whole lines from WriteLine are
/// kept; Write fragments are dropped.
/// </summary>
public class LogLines : TraceListener
{
    public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
    public LogLines() { Trace.Listeners.Add(this); }
    public override void Write(string message) { }
    public override void WriteLine(string message) { Lines.Add(message); }
    /// <summary>
    /// Takes lines in arrival order, waiting up to five seconds for each next one, and discards
    /// those that don't match. It returns false once five seconds pass with no new line. Lines
    /// taken before a match are consumed, so a later call sees only what came after.
    /// </summary>
    public bool Saw(string text)
    {
        string line;
        while (Lines.TryTake(out line, 5000)) if (line.Contains(text)) return true;
        return false;
    }
    protected override void Dispose(bool disposing) { Trace.Listeners.Remove(this); base.Dispose(disposing); }
}

public class StateVariablesTests
{
    [Fact]
    public void ValueComesBackTypedFromTheSessionState()
    {
        StateVariables.Set("count", 42);
        Assert.Equal(42, PhoneApplicationService.Current.State["count"]);
        Assert.Equal(42, StateVariables.Get<int>("count"));
        // Get of a stored value under another type gives null, as does a name that was never set.
        Assert.Null(StateVariables.Get<string>("count"));
        Assert.Null(StateVariables.Get<string>("missing"));
    }

    [Fact]
    public void UnserializableValueIsRefusedWhileChecked()
    {
        Action unserializable = () => { };
        // With the check on, Set throws and must leave the session state without the entry.
        Assert.Throws<Exception>(() => StateVariables.Set("action", unserializable));
        Assert.False(PhoneApplicationService.Current.State.ContainsKey("action"));
        // The flag is static, so the finally restores it to keep later tests checked.
        StateVariables.CheckIsSerializable = false;
        try { StateVariables.Set("action", unserializable); }
        finally { StateVariables.CheckIsSerializable = true; }
        // Assert.Same shows the very same delegate instance is kept, not a copy.
        Assert.Same(unserializable, StateVariables.Get<Action>("action"));
    }
}

public class PersistentVariablesTests
{
    [Fact]
    public void ValueIsStoredReadAndDeleted()
    {
        PersistentVariables.Set("item", new Item { Name = "a", Count = 2 });
        Assert.True(PersistentVariables.Exists("item"));
        Assert.Equal(2, PersistentVariables.Get<Item>("item").Count);
        PersistentVariables.Delete("item");
        Assert.False(PersistentVariables.Exists("item"));
        Assert.Null(PersistentVariables.Get<Item>("item"));
    }

    [Fact]
    public void EmptyNameDoesNothing()
    {
        // Set ignores an empty name, so Get gives the type's default, 0 for int.
        PersistentVariables.Set("", 5);
        Assert.False(PersistentVariables.Exists(""));
        Assert.Equal(0, PersistentVariables.Get<int>(""));
    }
}

public class SerializerAndLoggerTests
{
    [Fact]
    public void ObjectGoesToJsonAndBack()
    {
        string json = Serializer.WriteFromObject(new Item { Name = "a", Count = 2 });
        // The expected string fixes both the property order, Count before Name, and the absence of
        // whitespace.
        Assert.Equal("{\"Count\":2,\"Name\":\"a\"}", json);
        Assert.Equal("a", Serializer.ReadToObject<Item>(json).Name);
    }

    [Fact]
    public void LoggerWritesTheFormattedLine()
    {
        using (var log = new LogLines())
        {
            new DebugLogger().Write("{0} of {1}", 1, 2);
            Assert.True(log.Saw("1 of 2"));
        }
    }
}

public class VersionManagementTests
{
    /// <summary>
    /// Session-state key under which the tests expect the app version to be cached.
    /// </summary>
    const string StateName = "NorthernLights_AppVersion";

    [Fact]
    public void VersionIsReadFromTheManifestAndKept()
    {
        // With no cached entry, GetVersion must read the manifest found in the current directory,
        // which is expected to say 1.2.3.4. It should then store that version under StateName.
        PhoneApplicationService.Current.State.Remove(StateName);
        Assert.Equal(new Version(1, 2, 3, 4), VersionManagement.GetVersion());
        Assert.Equal(new Version(1, 2, 3, 4), PhoneApplicationService.Current.State[StateName]);
        // A cached value wins over the manifest, which shows that GetVersion looks at session
        // state first.
        StateVariables.Set(StateName, new Version(9, 0));
        Assert.Equal(new Version(9, 0), VersionManagement.GetVersion());
        PhoneApplicationService.Current.State.Remove(StateName);
    }

    [Fact]
    public void VersionIsNullWithoutFileOrAttribute()
    {
        // The current directory is process-wide, so the finally restores it. The new temporary
        // folder has no manifest, which gives null.
        string folder = Directory.CreateTempSubdirectory().FullName, previous = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try
        {
            PhoneApplicationService.Current.State.Remove(StateName);
            Assert.Null(VersionManagement.GetVersion());
            // A manifest whose App element has no Version attribute also gives null.
            File.WriteAllText("WMAppManifest.xml", "<Deployment><App Title=\"t\" /></Deployment>");
            Assert.Null(VersionManagement.GetVersion());
        }
        finally { Directory.SetCurrentDirectory(previous); }
    }

    /// <summary>
    /// Serves one answer on 127.0.0.1 and gives its address.
    /// </summary>
    static string Serve(string status, string body, out Task served)
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for the
        // address.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        served = Task.Run(() =>
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream);
                // Reads request lines until the blank line ending the headers (or the end of the
                // stream), then answers without reading any request body.
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                // Content-Length uses the string length, which matches the byte count only because
                // the bodies are ASCII.
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
            }
            listener.Stop();
        });
        return $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/version.txt";
    }

    [Fact]
    public void HigherVersionRunsTheAction()
    {
        PhoneApplicationService.Current.State.Remove(StateName);
        using (var log = new LogLines())
        using (var ran = new ManualResetEventSlim())
        {
            VersionManagement.CheckForNewVersion(Serve("200 OK", "1.2.4.0", out _), ran.Set);
            Assert.True(ran.Wait(10000));
            Assert.True(log.Saw("New version available of application. v1.2.3.4 vs. v1.2.4.0."));
        }
    }

    [Fact]
    public void EqualVersionErrorPageOrEmptyAddressRunNothing()
    {
        PhoneApplicationService.Current.State.Remove(StateName);
        using (var log = new LogLines())
        using (var ran = new ManualResetEventSlim())
        {
            VersionManagement.CheckForNewVersion(Serve("200 OK", "1.2.3.4", out Task served), ran.Set);
            // Waiting on the served task only ensures the equal-version answer was sent. That
            // check must still never run the action.
            Assert.True(served.Wait(10000));
            string errorPage = Serve("404 Not Found", "missing", out _);
            VersionManagement.CheckForNewVersion(errorPage, ran.Set);
            // An error status is expected to be logged with the address in square brackets.
            Assert.True(log.Saw("Error occured accessing endpoint: [" + errorPage + "]."));
            VersionManagement.CheckForNewVersion("", ran.Set);
            Assert.True(log.Saw("parameter 'uri' is not set."));
            // After all three checks, the action gets one more second and still must not have run.
            Assert.False(ran.Wait(1000));
        }
    }
}
