using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(VoiceHotKey.Tests.TestSetup))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoiceHotKey.Tests;

/// <summary>
/// The real App on the headless platform. The app data (XDG_CONFIG_HOME) and the temp folder, where the
/// single-instance pipe lives, point at a fresh folder, so a test run never meets a running program.
/// </summary>
public static class TestSetup
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions())
        .UseReactiveUI();

    [ModuleInitializer]
    internal static void PointAppDataAtAFreshFolder()
    {
        var root = Directory.CreateTempSubdirectory("vhk-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(root, "tmp")).FullName);
    }
}
