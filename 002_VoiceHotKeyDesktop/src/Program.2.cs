using Avalonia;
using Microsoft.Extensions.DependencyInjection;
using NuGet.Versioning;
using VoiceHotKey.Desktop.Platforms;
using VoiceHotKey.Platforms;
using VoiceHotKey.Desktop.Platforms.Audio;
using VoiceHotKey.Desktop.Platforms.Keyboard;
using VoiceHotKey.Desktop.Platforms.Mouse;
using VoiceHotKey.Platforms.Audio;
using VoiceHotKey.Platforms.Keyboard;
using VoiceHotKey.Platforms.Mouse;
using System.Diagnostics.CodeAnalysis;
using Velopack;
using VoiceHotKey;

namespace VoiceHotKey.Desktop;

[RequiresUnreferencedCode("Calls DynamicBehavior.")]
class Program
{
  [STAThread]
  public static void Main(string[] args)
  {
    // Must be assigned before the app is built so App can register the Windows services.
    App.UsePlatform = UsePlatform;

    // Velopack runs first so that install, update and uninstall invocations are handled by its
    // fast callbacks before any window starts; those callbacks run while the installer waits.
    VelopackApp.Build()
      .WithBeforeUninstallFastCallback(UninstallHook)
      .WithAfterInstallFastCallback(InstallHook)
      .WithAfterUpdateFastCallback(UpdateHook)
      .Run();

    // Set by the install or update hook; the warm-up run must not fall through to a second, normal
    // app start.
    if (Global.PreJIT)
    {
      return;
    }

    BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
  }

  private static void UninstallHook(SemanticVersion version)
  {
    var appDataPath = Environment.GetFolderPath(
      Environment.SpecialFolder.ApplicationData
    );

    var appBase = Path.Combine(appDataPath, "VoiceHotKey");

    DeleteRecursive(appBase);
  }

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
    }

    // Fallback when the recursive delete fails: remove whatever children can be removed and skip
    // the rest.
    try
    {
      foreach (var subDir in Directory.EnumerateDirectories(dir).ToArray())
      {
        DeleteRecursive(subDir);
      }

      foreach (var file in Directory.EnumerateFiles(dir).ToArray())
      {
        try
        {
          File.Delete(file);
        }
        catch { }
      }
    }
    catch
    {
      return;
    }
  }

  private static void UsePlatform(IServiceCollection serviceCollection)
  {
    serviceCollection
      .AddSingleton<WindowsPlatform>()
      .AddSingleton<IPlatform>(x =>
        x.GetRequiredService<WindowsPlatform>()
      )
      .AddSingleton<IGlobalKeyboardHook, GlobalKeyboardHook>()
      .AddSingleton<IGlobalMouseHook, GlobalMouseHook>()
      .AddSingleton<IAudioFactory, WindowsAudioFactory>()
      ;
  }

  private static void InstallHook(SemanticVersion version)
  {
    Global.PreJIT = true;

    Task.Run(() => BuildAvaloniaApp().StartWithClassicDesktopLifetime(Array.Empty<string>()));

    // Waits at most 29 seconds for the warmed-up app to signal readiness, then returns even if it
    // never does, so installation cannot hang.
    Global.PreJITReadyEvent.WaitOne(29000);
  }

  private static void UpdateHook(SemanticVersion version)
  {
    Global.PreJIT = true;

    Task.Run(() => BuildAvaloniaApp().StartWithClassicDesktopLifetime(Array.Empty<string>()));

    // Updates allow a shorter 14 second wait than installs.
    Global.PreJITReadyEvent.WaitOne(14000);
  }

  public static AppBuilder BuildAvaloniaApp()
  {
    var builder = AppBuilder.Configure<App>()
      .UseWin32();

    // Below Windows 10 only software rendering is used.
    if (!OperatingSystem.IsWindowsVersionAtLeast(10))
    {
      builder = builder.With(new Win32PlatformOptions
      {
        RenderingMode = new Win32RenderingMode[] { Win32RenderingMode.Software }
      });
    }

    return builder
      .UseSkia()
      .LogToTrace()
      .UseReactiveUI();
  }
}
