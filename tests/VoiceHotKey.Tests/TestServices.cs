using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.Desktop.Platforms;

namespace VoiceHotKey.Tests;

/// <summary>
/// The program's services, built by the real VoiceHotKeyAppBuilder with the desktop stand-ins
/// registered by Program.UsePlatform itself. Call on the UI thread ([AvaloniaFact]).
/// </summary>
internal static class TestServices
{
    public static ServiceProvider Build()
    {
        var usePlatform = typeof(WindowsPlatform).Assembly.GetType("VoiceHotKey.Desktop.Program")!
            .GetMethod("UsePlatform", BindingFlags.NonPublic | BindingFlags.Static)!;
        VoiceHotKeyAppBuilder.UsePlatform = services => usePlatform.Invoke(null, [services]);
        return new VoiceHotKeyAppBuilder().Build();
    }
}
