using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Evmeto.RunbookStudio.Helpers;

/// <summary>
/// Enforces that only one instance of RunbookStudio runs at a time.
/// Uses a named Mutex to detect a running instance and a named pipe to
/// forward command-line arguments to the already-running instance.
/// </summary>
public sealed class SingleInstanceGuard : IDisposable
{
    /// <summary>
    /// The Local\ prefix scopes the mutex to the current logon session, so each session can run its
    /// own copy.
    /// </summary>
    private const string MutexName = "Local\\Evmeto.RunbookStudio.SingleInstance.7f3e9d2a-4c1b-4a6e-9f0d-1b2c3d4e5f60";
    private const string PipeName = "Evmeto.RunbookStudio.Activate.7f3e9d2a-4c1b-4a6e-9f0d-1b2c3d4e5f60";

    // Delimiter chosen because it cannot appear in a Windows command-line argument
    private const char ArgSeparator = '\0';

    private readonly Mutex _mutex;
    private volatile bool _disposed;

    public SingleInstanceGuard()
    {
        // Ownership is granted only when this call creates the mutex, so only the first instance
        // holds it.
        _mutex = new Mutex(initiallyOwned: true, MutexName, out var createdNew);
        IsFirstInstance = createdNew;
    }

    /// <summary>
    /// True when this is the first instance of the application.
    /// </summary>
    public bool IsFirstInstance { get; }

    /// <summary>
    /// ReleaseMutex must run on the thread that constructed the guard, because only the owning
    /// thread may release a mutex.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;

        if (IsFirstInstance)
        {
            _mutex.ReleaseMutex();
        }

        _mutex.Dispose();
    }

    /// <summary>
    /// Listens on the named pipe for activation requests from secondary
    /// instances. Each request delivers the command-line arguments that a
    /// user tried to launch with; the first instance should activate itself
    /// and act on those arguments.
    /// </summary>
    public void ListenForActivationRequests(Action<string[]> onActivateRequested)
    {
        // A background thread does not keep the process alive, because WaitForConnection can block
        // indefinitely.
        var listenerThread = new Thread(() => ListenLoop(onActivateRequested))
        {
            IsBackground = true,
        };

        listenerThread.Start();
    }

    /// <summary>
    /// Sends the given command-line arguments to the already-running instance.
    /// </summary>
    public void SignalRunningInstance(string[] args)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", SessionPipeName(), PipeDirection.Out);
            // Waits up to 2000 ms for a listener. If none answers, or any step fails, the
            // arguments are dropped without error.
            client.Connect(timeout: 2000);

            using var writer = new StreamWriter(client, Encoding.UTF8);
            writer.AutoFlush = true;
            writer.Write(string.Join(ArgSeparator, args));
        }
        catch (Exception)
        {
        }
    }

    private static string SessionPipeName()
    {
        using var process = Process.GetCurrentProcess();
        return PipeName + "." + process.SessionId;
    }

    private void ListenLoop(Action<string[]> onActivateRequested)
    {
        while (!_disposed)
        {
            try
            {
                // One server instance at a time, so requests are handled one after another. A new
                // pipe is created per connection.
                using var server = new NamedPipeServerStream(
                    SessionPipeName(),
                    PipeDirection.In,
                    maxNumberOfServerInstances: 1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.None);

                server.WaitForConnection();

                using var reader = new StreamReader(server, Encoding.UTF8);
                // Reads until the client closes its end, so one connection carries exactly one
                // request.
                var payload = reader.ReadToEnd();

                // Empty arguments are removed by the split, so an argument passed as "" never
                // arrives.
                var args = string.IsNullOrEmpty(payload)
                    ? Array.Empty<string>()
                    : payload.Split(ArgSeparator, StringSplitOptions.RemoveEmptyEntries);

                onActivateRequested(args);
            }
            catch (Exception) when (!_disposed)
            {
            }
            catch (Exception)
            {
                break;
            }
        }
    }
}
