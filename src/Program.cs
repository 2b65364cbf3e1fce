using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;

namespace PdfApp;

sealed class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // A true result means another instance took the files, so this process exits before any UI
        // starts.
        if (SingleInstance.HandOver(args)) return;

        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    // Also used by the visual designer. WM_CLASS is set so that X11 desktops group the
    // windows under the program's name.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .With(new X11PlatformOptions { WmClass = "RizmaPDF" })
            .LogToTrace();
}

// One instance: if a mutex for this desktop session exists, hand files over to that
// instance and exit. The name depends on the user, the session and the package.
public static class SingleInstance
{
    private static readonly string Name = MakeName();

    // Lets the running instance bring its window to the front.
    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int processId);

    // Windows: session id; elsewhere: the Wayland and X display.
    private static string MakeName()
    {
        // Two sessions of one user get different names, so each desktop keeps its own instance.
        var session = OperatingSystem.IsWindows()
            ? Process.GetCurrentProcess().SessionId.ToString()
            : Environment.GetEnvironmentVariable("WAYLAND_DISPLAY") + "|" + Environment.GetEnvironmentVariable("DISPLAY");
        var key = $@"{Environment.UserDomainName}\{Environment.UserName}|{session}|{Settings.PackageFamily}";
        // Twenty hex characters of the SHA-256 keep the mutex and pipe name short and free of path
        // characters.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..20];
        return "RizmaPDF-" + hash;
    }

    // Returns true when the files were handed over to an already running instance.
    public static bool HandOver(string[] args)
    {
        try
        {
            // Creating the mutex doubles as the test; if creation throws, this process just starts
            // normally.
            _mutex = new Mutex(true, Name, out var first);
            if (first) return false;
        }
        catch
        {
            return false;
        }

        // Normalise relative paths - the second instance may live in a different working
        // directory.
        var paths = new List<string>();
        foreach (var a in args)
        {
            string full;
            // Arguments that are not valid paths are dropped instead of failing the whole
            // hand-over.
            try { full = Path.GetFullPath(a); }
            catch { continue; }
            paths.Add(full);
        }

        try
        {
            // Minus one lets any process take the foreground, since the owner's process id is not
            // known here.
            if (OperatingSystem.IsWindows()) AllowSetForegroundWindow(-1);
            using var pipe = new NamedPipeClientStream(".", Name,
                PipeDirection.Out, PipeOptions.CurrentUserOnly);
            // Waits at most five seconds for the running instance to open its pipe.
            pipe.Connect(5000);
            var data = Encoding.UTF8.GetBytes(Header + "\n" + string.Join("\n", paths));
            // The listener discards anything over MaxMessage, so an oversized list is opened here
            // instead; the handle of the mutex this process does not own is released, so it does
            // not listen.
            if (data.Length > MaxMessage)
            {
                _mutex.Dispose();
                _mutex = null;
                return false;                                // caller launches instead
            }
            pipe.Write(data);
            pipe.Flush();

            _mutex.Dispose();
            _mutex = null;
            return true;
        }
        catch
        {
            try
            {
                // If the sending fails, the owner may have exited meanwhile; taking the mutex
                // makes this process the new owner, otherwise the handle is released.
                if (!_mutex.WaitOne(0))
                {
                    _mutex.Dispose();
                    _mutex = null;
                }
            }
            catch (AbandonedMutexException) { /* ownership acquired - keep it */ }
            catch
            {
                _mutex = null;
            }
            return false;            // fallback: launch instead
        }
    }

    private const string Header = "RIZMA1";
    private const int MaxMessage = 64 * 1024;
    private static Mutex _mutex;

    // Instance that owns the mutex: accepts connections and passes lists of files.
    public static void Listen(Action<IReadOnlyList<string>> received)
    {
        // Only the process that created the mutex listens.
        if (_mutex == null) return;
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    // One server at a time; a new one is created for each connection after the
                    // previous one closes.
                    using var pipe = new NamedPipeServerStream(Name, PipeDirection.In, 1,
                        PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                    await pipe.WaitForConnectionAsync().ConfigureAwait(false);
                    using var ms = new MemoryStream();
                    var chunk = new byte[4096];
                    // A client that stays connected without closing is dropped after five seconds
                    // by the cancellation, caught below.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    int n;
                    while ((n = await pipe.ReadAsync(chunk, cts.Token).ConfigureAwait(false)) > 0)
                    {
                        ms.Write(chunk, 0, n);
                        if (ms.Length > MaxMessage) break;           // noise/attack
                    }
                    if (ms.Length > MaxMessage) continue;
                    var parts = Encoding.UTF8.GetString(ms.ToArray()).Split('\n');
                    // Messages without the header line are ignored; empty lines, including a
                    // trailing one, are filtered out.
                    if (parts.Length == 0 || parts[0] != Header) continue;
                    // Called on a pool thread, so the callback has to marshal to the UI itself.
                    received(parts.Skip(1).Where(l => l.Length > 0).ToList());
                }
                catch
                {
                    // Pauses after any error so a failing pipe does not spin the loop.
                    await Task.Delay(500).ConfigureAwait(false);
                }
            }
        });
    }
}
