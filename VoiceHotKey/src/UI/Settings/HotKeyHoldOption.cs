/*
 * Lists the ways a hot key can be pressed: Hold and NoHold for actions that record, and a separate
 * Press option for the rest. Get turns a saved option string back into one of these instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.UI.Settings;

internal sealed class HotKeyHoldOption : ViewModelBase
{
    /// <summary>
    /// Left out of Items so it is not among the hold choices, yet Get still returns this exact
    /// instance, which callers compare by reference.
    /// </summary>
    public static HotKeyHoldOption PressHoldOption = new HotKeyHoldOption(
        "Press",
        () => Lang.Resources.Press);
    
    public static readonly IReadOnlyCollection<HotKeyHoldOption> Items = new[]
    {
        new HotKeyHoldOption(
            "Hold",
            () => Lang.Resources.HoldAndTalk),
        new HotKeyHoldOption(
            "NoHold",
            () => Lang.Resources.TapToStartStop),
    };

    private readonly Func<string> _getName;

    public string Option { get; }
    
    public string Name => _getName.Invoke();

    public HotKeyHoldOption(string option, Func<string> getName)
    {
        _getName = getName;
        this.Option = option;
    }

    public static HotKeyHoldOption Get(string option)
    {
        if (option == PressHoldOption.Option)
        {
            return PressHoldOption;
        }
        
        return Items.FirstOrDefault(x => x.Option == option) ?? Items.First();
    }
    
    public override string ToString() => Name;
}
