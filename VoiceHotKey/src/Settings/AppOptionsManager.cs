/*
 * Gives the program one OptionsStore per settings file, all in the application data directory,
 * plus shortcuts into the sections of the main options file. Changed saves that main file and then
 * makes the run-on-start-up state follow its setting. EnsureHasDefault writes the hotkeys file
 * once, moving older hotkeys out of the activation section.
 */
using NLog;
using VoiceHotKey.Core;
using VoiceHotKey.Settings;

namespace VoiceHotKey;

internal sealed class AppOptionsManager : IAppOptionsManager
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Global.RunOnStartUp starts from the stored setting, with null read as false, so Changed acts
    /// only on a real change.
    /// </summary>
    public AppOptionsManager(Pathes pathes)
    {
        var dir = pathes.AppDataDir;
        var context = OptionsSourceGenerationContext.Custom;
        AppOptions = new(global::System.IO.Path.Combine(dir, "options.json"), context.AppOptions);
        HotKeys = new(global::System.IO.Path.Combine(dir, "hotkeys.json"), context.HotKeysOptions);
        AI = new(global::System.IO.Path.Combine(dir, "ai.json"), context.AIOptions);
        Substitutions = new(global::System.IO.Path.Combine(dir, "substitutions.json"), context.SubstitutionOptions);
        AccountOptions = new(global::System.IO.Path.Combine(dir, "account.json"), context.AccountOptions);
        NotificationsOptions = new(global::System.IO.Path.Combine(dir, "notifications.json"), context.NotificationsOptions);
        Balancers = new(global::System.IO.Path.Combine(dir, "balancers.json"), context.BalancersOptions);

        Global.RunOnStartUp = System.RunOnStartUp ?? false;
    }

    public OptionsStore<AppOptions> AppOptions { get; }
    public OptionsStore<HotKeysOptions> HotKeys { get; }
    public OptionsStore<AIOptions> AI { get; }
    public OptionsStore<SubstitutionOptions> Substitutions { get; }
    public OptionsStore<AccountOptions> AccountOptions { get; }
    public OptionsStore<NotificationsOptions> NotificationsOptions { get; }
    public OptionsStore<BalancersOptions> Balancers { get; }

    /// <summary>
    /// Each shortcut loads the main options and so gets the same shared instance; edits made
    /// through them are written by Changed.
    /// </summary>
    public ActivationOptions Activation => AppOptions.Load().Activation;
    public TranscribeOptions Transcribe => AppOptions.Load().Transcribe;
    public AudioRecordingOptions Recording => AppOptions.Load().Recording;

    // Inside this class "System" is this property: use global::System for the namespace.
    public SystemOptions System => AppOptions.Load().System;

    public void Changed()
    {
        AppOptions.Changed();

        // Run on start-up follows the setting whenever it changes.
        var runOnStartUp = System.RunOnStartUp ?? false;
        if (runOnStartUp != Global.RunOnStartUp)
        {
            Global.RunOnStartUp = runOnStartUp;
            Global.ApplyRunOnStartUp();
        }
    }

    public bool EnsureHasDefault()
    {
        if (HotKeys.FileExists)
        {
            return true;
        }

        // Older versions kept the hotkeys in the activation options.
        var legacy = Activation.HotKeys;
        var hotKeys = HotKeys.Load();
        // An empty legacy list also falls back to the default hotkeys.
        hotKeys.Items = legacy is { Count: > 0 } ? legacy : HotKeysOptions.CreateDefault().Items;
        HotKeys.Save();
        // Clearing the legacy list, empty or not, keeps it from being migrated again; the main
        // file is saved because the hotkeys now live only in their own file.
        if (legacy is not null)
        {
            Activation.HotKeys = null;
            AppOptions.Save();
        }

        Logger.Info("Default hotkeys written");
        return false;
    }
}
