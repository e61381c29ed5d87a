/*
 * Saves options through one AppOptionsManager and reads them back through a new one on the same
 * folder, to show that each section persists. FreshConfigFolder points XDG_CONFIG_HOME at a new
 * temporary folder for one test. Disposing it restores the previous value and deletes the folder
 * with everything saved in it.
 */
using Avalonia.Input;
using VoiceHotKey.Settings;
using Xunit;

namespace VoiceHotKey.Tests;

/// <summary>
/// Points the app-data folder at a new empty folder for one test.
/// </summary>
internal sealed class FreshConfigFolder : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the value from before
    /// the test.
    /// </summary>
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly string _folder = Directory.CreateTempSubdirectory("vhk-config-").FullName;

    public FreshConfigFolder() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
        Directory.Delete(_folder, true);
    }
}

public class SettingsTests
{
    [Fact]
    public void Settings_persist_and_load_again_in_a_new_manager()
    {
        using var _ = new FreshConfigFolder();
        var first = new AppOptionsManager(new Pathes());

        // Returns false on the empty folder. A second manager on the same folder then gets true,
        // plus a single default RightCtrl "Transcribe"/"Hold" hotkey.
        Assert.False(first.EnsureHasDefault());
        first.System.MinimizeWindow = true;
        first.Recording.DelayBeforeStop = 750;
        // Each section is saved on its own: Changed for the main options, Substitutions.Changed
        // for the rules, Save for the notifications.
        first.Changed();
        first.Substitutions.Load().Items.Add(new SubstitutionPair("teh", "the"));
        first.Substitutions.Changed();
        first.NotificationsOptions.Load().RemindToUseInterval = 17;
        first.NotificationsOptions.Save();

        var second = new AppOptionsManager(new Pathes());

        Assert.True(second.EnsureHasDefault());
        var hotKey = Assert.Single(second.HotKeys.Load().Items);
        Assert.Equal([Key.RightCtrl], hotKey.ModifierKeys);
        Assert.Equal(("Transcribe", "Hold"), (hotKey.Action, hotKey.HoldOption));
        Assert.True(second.System.MinimizeWindow);
        Assert.Equal(750, second.Recording.DelayBeforeStop);
        Assert.Equal(new SubstitutionPair("teh", "the"), Assert.Single(second.Substitutions.Load().Items));
        Assert.Equal(17, second.NotificationsOptions.Load().RemindToUseInterval);
        // Repeated loads of a section return the same instance.
        Assert.Same(second.AI.Load(), second.AI.Load());
    }
}
