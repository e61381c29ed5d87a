/*
 * Lets a later launch pass a command to the instance already running, over a local named pipe.
 * SendCommand connects as a client and writes one line. StartServer runs a thread-pool loop that
 * takes one client at a time and reads one line. When that line equals ShowUICommand, the loop
 * calls ApplicationViewModel.Show on the UI thread. StopServer cancels the shared token to end the
 * loop.
 */
using System.IO.Pipes;
using Avalonia.Threading;
using NLog;
using VoiceHotKey.Extensions;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.Core;

internal static class IPC
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private const string PipeName = "VoiceHotKeyPipe5519072b9536406c82832694496e1449";
    public const string ShowUICommand = "SHOW_UI";

    /// <summary>
    /// Shared by the loop and StopServer and never replaced, so after one cancel a later
    /// StartServer exits its loop at once.
    /// </summary>
    private static readonly CancellationTokenSource CancellationTokenSource = new();

    /// <summary>
    /// Errors are logged rather than thrown, so a failed send does not stop the caller; false then
    /// tells that no other instance took the command.
    /// </summary>
    public static bool SendCommand(string command)
    {
        try
        {
            using var pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
            // Waits up to one second for a listening server; the timeout exception is caught below
            // and yields false.
            pipeClient.Connect(1000);
            using var writer = new StreamWriter(pipeClient);
            writer.WriteLine(command);
            writer.Flush();
            Logger.Trace("Send IPC {command} to other instance", command);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "failed to send command {command}", command);
            return false;
        }
    }

    public static void StartServer()
    {
        Task.Run(RunServerAsync);
    }

    public static async Task RunServerAsync()
    {
        while (!CancellationTokenSource.IsCancellationRequested)
        {
            try
            {
                // A fresh server stream each pass, disposed when the pass ends, so the pipe is
                // free for the next client.
                await using var pipeServerStream = new NamedPipeServerStream(PipeName, PipeDirection.In);
                // On StopServer this throws OperationCanceledException, caught by the general
                // handler, and the loop condition then ends the loop.
                await pipeServerStream.WaitForConnectionAsync(CancellationTokenSource.Token);
                using var reader = new StreamReader(pipeServerStream);

                var command = await reader.ReadLineExAsync(CancellationTokenSource.Token);
                Logger.Trace("Received IPC command {command}", command);
                // Any other line, or null when the client closes without writing, is logged and
                // ignored.
                if (command == ShowUICommand)
                    Dispatcher.UIThread.Invoke(() => ApplicationViewModel.Show(MainWindowTabs.Main));
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "failed to process IPC command");
                // Pauses three seconds so a recurring I/O error does not spin the loop.
                await Task.Delay(3000);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "failed to process IPC command");
            }
        }
    }

    public static void StopServer()
    {
        try
        {
            CancellationTokenSource.Cancel();
        }
        catch
        {
        }
    }
}
