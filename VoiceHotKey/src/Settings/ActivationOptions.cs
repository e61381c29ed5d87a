namespace VoiceHotKey.Settings;

public class ActivationOptions
{
    public int Version { get; set; }

    /// <summary>
    /// Where older versions kept the hotkeys; they are moved to HotKeysOptions.
    /// </summary>
    public List<HotKeyRecord>? HotKeys { get; set; }

    public bool LogKeys { get; set; }
    public bool LogMouse { get; set; }

    /// <summary>
    /// Null until decided.
    /// </summary>
    public bool? AllowTrackingKeyboard { get; set; }

    public bool? AllowTrackingMouse { get; set; }
    public bool UseInitialWindow { get; set; }

    /// <summary>
    /// Sets an undecided tracking flag from whether a hotkey uses keys or a mouse button; true when
    /// it changed a flag.
    /// </summary>
    public bool SetDefaultTracking(HotKeysOptions hotKeysOptions)
    {
        var changed = false;
        if (AllowTrackingKeyboard == null)
        {
            AllowTrackingKeyboard = hotKeysOptions.Items.Any(x => x.Length > 0);
            changed = true;
        }

        if (AllowTrackingMouse == null)
        {
            AllowTrackingMouse = hotKeysOptions.Items.Any(x => x.IsMouse());
            changed = true;
        }

        return changed;
    }
}
