using VoiceHotKey.Settings;

namespace VoiceHotKey;

/// <summary>
/// Every options file of the program; each Load gives one shared, mutable instance.
/// </summary>
public interface IAppOptionsManager
{
    OptionsStore<AppOptions> AppOptions { get; }
    OptionsStore<HotKeysOptions> HotKeys { get; }
    OptionsStore<AIOptions> AI { get; }
    OptionsStore<SubstitutionOptions> Substitutions { get; }
    OptionsStore<AccountOptions> AccountOptions { get; }
    OptionsStore<NotificationsOptions> NotificationsOptions { get; }
    OptionsStore<BalancersOptions> Balancers { get; }

    ActivationOptions Activation { get; }
    TranscribeOptions Transcribe { get; }
    AudioRecordingOptions Recording { get; }
    SystemOptions System { get; }

    /// <summary>
    /// Saves AppOptions.
    /// </summary>
    void Changed();

    /// <summary>
    /// Writes the default hotkeys when there are none yet; false when it had to.
    /// </summary>
    bool EnsureHasDefault();
}
