/*
 * Entry point for the Windows desktop app. It hands Windows service registrations to
 * VoiceHotKeyAppBuilder, registers Velopack install, update and uninstall callbacks, and then
 * starts the Avalonia desktop lifetime. Each callback sets _disableTryKillUpdateExe. The install
 * and update callbacks also set Global.PreJIT and run the whole app on a background task, waiting
 * a bounded time for a ready event. Main returns right after Velopack's Run when PreJIT is set.
 * Otherwise it first tries to kill a leftover Update process, then starts the UI.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.ReactiveUI;
using Microsoft.Extensions.DependencyInjection;
using Velopack;
using VoiceHotKey.Desktop.Platforms;
using VoiceHotKey.Desktop.Platforms.Audio;
using VoiceHotKey.Desktop.Platforms.Keyboard;
using VoiceHotKey.Desktop.Platforms.Mouse;
using VoiceHotKey.Platforms;
using VoiceHotKey.Platforms.Audio;
using VoiceHotKey.Platforms.Keyboard;
using VoiceHotKey.Platforms.Mouse;

namespace VoiceHotKey.Desktop;

[RequiresUnreferencedCode("Calls DynamicBehavior.")]
class Program
{
    /// <summary>
    /// Set by all four Velopack callbacks, so TryKillUpdateExe does nothing in a process started
    /// for an install, update or uninstall step.
    /// </summary>
    private static bool _disableTryKillUpdateExe;

    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // Assigned before any BuildAvaloniaApp call, including the ones the install and update
        // hooks start from inside Run.
        VoiceHotKeyAppBuilder.UsePlatform = UsePlatform;
        VelopackApp.Build()
            .OnBeforeUpdateFastCallback(BeforeUpdateCallback)
            .OnBeforeUninstallFastCallback(UninstallHook)
            .OnAfterInstallFastCallback(InstallHook)
            .OnAfterUpdateFastCallback(UpdateHook)
            .Run();

        // When an install or update hook has already run the app on a background task, Main exits
        // here instead of starting a second UI.
        if (Global.PreJIT)
        {
            return;
        }

        TryKillUpdateExe();
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    private static void BeforeUpdateCallback(SemanticVersion version)
    {
        // A process that is about to be updated must leave the updater running, so this only turns
        // off the kill step.
        _disableTryKillUpdateExe = true;
    }

    private static void TryKillUpdateExe()
    {
        if (_disableTryKillUpdateExe)
        {
            return;
        }
        // Possibly updated, try to kill Update.exe
        try
        {
            // The marker file is a relative path, so it lives in the current working directory.
            // Once it exists, the kill attempt is skipped on later launches. If creating it
            // throws, the error is swallowed and the process scan still runs.
            if (File.Exists(".kill-update"))
            {
                return;
            }
            File.Create(".kill-update").Dispose();
        }
        catch
        {
            // ignored
        }

        try
        {
            var processes = Process.GetProcessesByName("Update");
            if (processes.Length == 0)
            {
                return;
            }
            var path = Pathes.UpdateExe();
            foreach (var process in processes)
            {
                try
                {
                    var processFilename = process.MainModule?.FileName;
                    if (string.IsNullOrEmpty(processFilename))
                    {
                        continue;
                    }
                    // Only an Update process whose main module path equals Pathes.UpdateExe() is
                    // killed. Other processes named Update are left alone. Reading MainModule can
                    // throw, and the surrounding catch ignores that.
                    if (path == processFilename)
                    {
                        // The update triggered another Update process.
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception e)
                        {
                            Global.WriteCriticalLog(e,
                                "Update.exe process was running when it should not! Failed to kill it.");
                        }
                    }
                }
                catch
                {
                    // Ignored
                }
            }
        }
        catch (Exception e)
        {
            Global.WriteCriticalLog(e, "Failed to resolve Update processes");
        }
    }

    private static void UninstallHook(SemanticVersion version)
    {
        _disableTryKillUpdateExe = true;
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "VoiceHotKey");
        DeleteRecursive(dir);
    }

    /// <summary>
    /// First tries one recursive Directory.Delete. If that throws, it deletes subdirectories
    /// depth-first and then each file on its own, ignoring every failure, so one locked file does
    /// not stop the rest. The fallback never removes dir itself.
    /// </summary>
    private static void DeleteRecursive(string dir)
    {
        try
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            return;
        }
        catch
        {
            // ignored
        }

        try
        {
            foreach (var subdir in Directory.EnumerateDirectories(dir).ToArray())
            {
                DeleteRecursive(subdir);
            }

            foreach (var f in Directory.EnumerateFiles(dir).ToArray())
            {
                try
                {
                    File.Delete(f);
                }
                catch
                {
                    // ignored
                }
            }
        }
        catch
        {
            // Ignored
        }
    }


    /// <summary>
    /// IPlatform resolves to the same WindowsPlatform singleton, so both service types share one
    /// instance.
    /// </summary>
    private static void UsePlatform(IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<WindowsPlatform>();
        serviceCollection.AddSingleton<IPlatform>(x => x.GetRequiredService<WindowsPlatform>());
        serviceCollection.AddSingleton<IGlobalKeyboardHook, GlobalKeyboardHook>();
        serviceCollection.AddSingleton<IGlobalMouseHook, GlobalMouseHook>();
        serviceCollection.AddSingleton<IAudioFactory, WindowsAudioFactory>();
    }

    /// <summary>
    /// Runs the full app on a thread-pool task with PreJIT set, then blocks for up to 25000 ms on
    /// Global.PreJITReadyEvent. If the event is null there is no wait, and the task is never
    /// awaited.
    /// </summary>
    private static void InstallHook(SemanticVersion version)
    {
        _disableTryKillUpdateExe = true;
        Global.PreJIT = true;
        Task.Run(() =>
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(Array.Empty<string>());
        });
        Global.PreJITReadyEvent?.WaitOne(25000);
    }

    /// <summary>
    /// Same as InstallHook, but it waits at most 14000 ms.
    /// </summary>
    private static void UpdateHook(SemanticVersion version)
    {
        _disableTryKillUpdateExe = true;
        Global.PreJIT = true;
        Task.Run(() =>
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(Array.Empty<string>());
        });
        Global.PreJITReadyEvent?.WaitOne(14000);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
    {
        var builder = AppBuilder.Configure<App>()
                                .UsePlatformDetect();
        // use software rendering if windows version is older than windows 10.
        if (OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 0, 0))
        {
            Global.SoftwareRendering = true;
            builder = builder.With(new Win32PlatformOptions
            {
                RenderingMode = new[] { Win32RenderingMode.Software }
            });
        }

        return builder
                         .UseSkia()
                         .LogToTrace()
                         .UseReactiveUI();
    }
}
