/*
 * Holds one microphone entry for the settings UI: a device id, a display name, and a live input
 * level and offline flag that raise change notifications for bindings.
 */
using ReactiveUI;
using VoiceHotKey.Lang;

namespace VoiceHotKey.UI.Settings;

public class MicrophoneViewModel : ReactiveObject
{
    public static readonly MicrophoneViewModel Default = new();

    private readonly string _name;
    private bool _offline = false;

    private double _level;
    public string Id { get; }

    public string Name
    {
        get
        {
            // An empty or null stored name falls back to the localized default-microphone text, so
            // the shared Default instance, built with an empty id and name, always shows that
            // text.
            if (!string.IsNullOrEmpty(_name))
            {
                return _name;
            }

            return Resources.DefaultMicrophone;
        }
    }

    public double Level
    {
        get => _level;
        set => this.RaiseAndSetIfChanged(ref _level, value);
    }

    public bool Offline
    {
        get => _offline;
        set => this.RaiseAndSetIfChanged(ref _offline, value);
    }

    public MicrophoneViewModel() : this(string.Empty, string.Empty)
    {
    }

    public MicrophoneViewModel(string id, string name)
    {
        Id = id;
        _name = name;
    }

    public override string ToString()
    {
        return Name;
    }
}
