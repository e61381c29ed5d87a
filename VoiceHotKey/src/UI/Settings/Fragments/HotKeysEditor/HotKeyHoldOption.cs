/*
 * Models how a hot key triggers: hold while talking, tap to start and stop, or a plain press for
 * actions that do not record. Get turns a stored option string into one of these shared instances,
 * so callers can compare options by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using VoiceHotKey.Lang;

namespace VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;

internal sealed class HotKeyHoldOption : ReactiveObject
{
    /// <summary>
    /// Press is kept outside Items, but Get still resolves the string "Press" to this instance.
    /// </summary>
    public static HotKeyHoldOption PressHoldOption =
            new HotKeyHoldOption("Press", () => Resources.Press);

    public static readonly IReadOnlyCollection<HotKeyHoldOption> Items =
        [
            new HotKeyHoldOption("Hold", () => Resources.HoldAndTalk),
            new HotKeyHoldOption("NoHold", () => Resources.TapToStartStop)
        ];

    private readonly Func<string> _getName;

    public string Option { get; }

    public string Name => _getName.Invoke();

    public HotKeyHoldOption(string option, Func<string> getName)
    {
        _getName = getName;
        Option = option;
    }

    public static HotKeyHoldOption Get(string option)
    {
        if (option == PressHoldOption.Option)
        {
            return PressHoldOption;
        }

        // A null or unknown string falls back to the last entry, NoHold.
        return Items.FirstOrDefault(x => x.Option == option) ?? Items.Last();
    }

    public override string ToString() => Name;
}
