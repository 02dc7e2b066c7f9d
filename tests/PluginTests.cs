/*
 * These tests drive the document plug-in end to end through a real WebSocket on localhost. They
 * send the JSON messages a browser extension would send, then ask the services the plug-in
 * registered in the shared registry what they now report. Send waits on a sentinel process id that
 * it reads straight from the server's id cache, so the lookups that follow see the messages
 * already taken in. Ids and names differ between tests, and the sentinel counter only grows, so
 * entries left by one test do not answer another.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Socket;
using Xunit;

// The socket server and its caches are static: one plug-in for the run, and the tests of this one class run in turn.
public class PluginTests
{
    /// <summary>
    /// The static initializer runs Start once, before any test touches this field, so the plug-in
    /// registers its services and starts listening once for the whole run.
    /// </summary>
    private static readonly ServiceRegistry Registry = Start();
    /// <summary>
    /// Each Send increments this first, giving 900001, 900002 and so on, far above the ids the
    /// tests use, from 11 to 61.
    /// </summary>
    private static int _Sentinel = 900000;

    private static ServiceRegistry Start()
    {
        var registry = new ServiceRegistry();
        // The registrator object is not kept; only what it puts into the registry is used
        // afterwards.
        new PluginRegistrator(registry);
        return registry;
    }

    private static ClientWebSocket Connect(int port)
    {
        var client = new ClientWebSocket();
        // Wait blocks until the handshake is done, so callers get an open socket, or an
        // AggregateException when nothing listens on that port.
        client.ConnectAsync(new Uri($"ws://localhost:{port}/Plugins.Socket.DocumentExtension"), CancellationToken.None).Wait();
        return client;
    }

    // Sends the messages as a browser extension does, then waits until a last one, sent after them, is taken in.
    // websocket-sharp 1.0.1 drops a connection whose first message comes while it opens (it calls Delegate.BeginInvoke,
    // which .NET 10 does not support), so the messages are sent again when that last one does not arrive.
    private static void Send(params string[] messages)
    {
        var sentinel = ++_Sentinel;
        // The cache stub returns null once an entry's time to live has passed, so a sentinel that
        // arrives but then expires also counts as missing.
        bool Missing() => DocumentSocketServer.DocumentCacheById.GetValueOrDefault(sentinel) == null;
        // In the worst case this is 3 attempts of 40 polls at 25 ms, about 3 seconds. After that
        // Send gives up without throwing, and the test's own assertions fail.
        for (int attempt = 0; attempt < 3 && Missing(); ++attempt)
        {
            using var client = Connect(15296);
            // With _Sentinel at 900001, the last message sent is {"ProcessId":900001}.
            foreach (var message in messages.Append("{\"ProcessId\":" + sentinel + "}"))
            {
                client.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }

            for (int i = 0; i < 40 && Missing(); ++i)
            {
                Thread.Sleep(25);
            }
        }
    }

    private static DocumentInfo GetDocument(string processName, int processId)
    {
        return Registry.Resolve<IDocumentRetreiver>().GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = processId });
    }

    private static ApplicationStatus? GetStatus(string processName, int processId)
    {
        return Registry.Resolve<IApplicationStatusProvider>().GetApplicationStatus(new ActiveProcess { ProcessName = processName, ProcessId = processId }, IntPtr.Zero);
    }

    [Fact]
    public void StartRegistersBothServicesAndListens()
    {
        Assert.IsType<SocketDocumentRetreiver>(Registry.Resolve<IDocumentRetreiver>());
        Assert.IsType<SocketStatusProvider>(Registry.Resolve<IApplicationStatusProvider>());
        var previous = Console.Error;
        var errors = new StringWriter();
        // Synchronized wraps the writer because the server may log from its own threads. Only the
        // output written while connecting is captured.
        Console.SetError(TextWriter.Synchronized(errors));
        using var client = Connect(15296);
        Console.SetError(previous);
        Assert.Equal(WebSocketState.Open, client.State);
        // The handshake of an ordinary connection writes no debug lines to the log as errors.
        Assert.DoesNotContain("|Debug|", errors.ToString());
    }

    [Fact]
    public void MessageWithProcessIdIsFoundById()
    {
        Send("{\"ProcessId\":11,\"ProcessName\":\"opera.exe\",\"Url\":\"https://example.org/a\",\"Title\":\"A\",\"DocumentType\":\"Web\",\"DocumentGroup\":\"G\"}");
        // The name "other" matches nothing, so the document is found by id 11 alone.
        var document = GetDocument("other", 11);
        Assert.Equal("https://example.org/a", document.DocumentName);
        Assert.Equal("G", document.DocumentGroupName);
        Assert.Equal("Web", document.DocumentType);
        Assert.Equal("A", document.Title);
    }

    [Fact]
    public void MessageWithProcessNameIsFoundByNameAndMappedName()
    {
        Send("{\"ProcessName\":\"Firefox.exe\",\"Url\":\"https://example.org/f\",\"DocumentType\":\"Web\"}");
        // Ids 21 and 22 have no message. The name match ignores case and a trailing ".exe": both
        // "firefox.exe" and "firefox" find the message sent as "Firefox.exe".
        Assert.Equal("https://example.org/f", GetDocument("firefox.exe", 21).DocumentName);
        Assert.Equal("https://example.org/f", GetDocument("firefox", 22).DocumentName);
        Assert.Null(GetDocument("unknown", 23));
    }

    [Fact]
    public void PrivateWindowIsPrivateAndUnknownProcessIsPublic()
    {
        Send("{\"ProcessId\":31,\"IsPrivate\":true,\"Url\":\"https://example.org/p\",\"DocumentType\":\"Web\"}");
        Assert.Equal(ApplicationStatus.Private, GetStatus("chrome", 31));
        // A process with no message gives Public, not null.
        Assert.Equal(ApplicationStatus.Public, GetStatus("unknown", 32));
    }

    [Fact]
    public void UrlWinsOverDocumentAndExtensionTakesUrlFromDocumentName()
    {
        Send("{\"ProcessId\":41,\"Url\":\"https://example.org/u\",\"Document\":\"d\",\"DocumentType\":\"Web\"}",
            "{\"ProcessId\":43,\"DocumentName\":\"Reading https://example.org/e now\"}",
            "{\"ProcessId\":44,\"DocumentName\":\"no address here\"}");
        Assert.Equal("https://example.org/u", GetDocument("p", 41).DocumentName);
        var extracted = GetDocument("p", 43);
        Assert.Equal("https://example.org/e", extracted.DocumentName);
        Assert.Equal("Extension", extracted.DocumentType);
        // Id 44 sent an address-free DocumentName, so no document is stored for it.
        Assert.Null(GetDocument("p", 44));
    }

    [Theory]
    [InlineData("Google Drive", "https://docs.example.com/d/1", "docs.example.com")]
    [InlineData("Word", "/home/me/report.docx", "report.docx")]
    [InlineData("Web", "https://example.org/x", "https://example.org/x")]
    public void UnsentDocumentGroupFollowsTheDocumentType(string documentType, string document, string expected)
    {
        // Every case reuses id 51. The cache setter replaces the entry, so each case reads back
        // its own message.
        Send($"{{\"ProcessId\":51,\"Document\":\"{document}\",\"DocumentType\":\"{documentType}\"}}");
        Assert.Equal(expected, GetDocument("p", 51).DocumentGroupName);
    }

    [Fact]
    public void IdMatchWinsOverNameMatch()
    {
        Send("{\"ProcessName\":\"vivaldi\",\"Url\":\"https://example.org/name\",\"DocumentType\":\"Web\"}",
            "{\"ProcessId\":61,\"Url\":\"https://example.org/id\",\"DocumentType\":\"Web\"}");
        // Both messages match "vivaldi" with id 61, and the one sent by id is returned.
        Assert.Equal("https://example.org/id", GetDocument("vivaldi", 61).DocumentName);
    }

    [Fact]
    public void SecondServerListensOnNextPortWhileFirstIsHeld()
    {
        // Reading Registry forces the first server to start and hold 15296 before the second one
        // is built.
        Assert.NotNull(Registry);
        new DocumentSocketServer();
        using var client = Connect(15297);
        Assert.Equal(WebSocketState.Open, client.State);
    }
}
