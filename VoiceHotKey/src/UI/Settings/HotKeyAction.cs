/*
 * Defines the fixed list of seven actions a hot key can run. Each entry pairs the id string kept
 * in settings records with name and tooltip text read from the localized resources. Get maps a
 * saved id back to its entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.UI.Settings;

internal sealed class HotKeyAction : ViewModelBase
{
    /// <summary>
    /// Order matters: the first entry, Transcribe, is what Get returns for an unknown or null id.
    /// </summary>
    public static readonly IReadOnlyCollection<HotKeyAction> Items = new[]
    {
        new HotKeyAction(
            "Transcribe",
            () => $"🎙️{Lang.Resources.Actions_Transcribe_Name}",
            () => Lang.Resources.Actions_Transcribe_Tooltip),
        new HotKeyAction(
            "TranscribeLowerCase",
            () => $"🔡{Lang.Resources.Actions_TranscribeLowerCase_Name.ToLowerInvariant()}",
            () => Lang.Resources.Actions_TranscribeLowerCase_Tooltip),
        new HotKeyAction(
            "Caps",
            () => $"🔠{Lang.Resources.Actions_Caps_Name.ToUpperInvariant()}",
            () => Lang.Resources.Actions_Caps_Tooltip),
        new HotKeyAction(
            "TranscribeLast",
            () => $"🔄{Lang.Resources.Actions_TranscribeLast_Name}",
            () => Lang.Resources.Actions_TranscribeLast_Tooltip),
        new HotKeyAction(
            "ShowHistory",
            () => $"🕒{Lang.Resources.Actions_ShowHistory_Name}",
            () => Lang.Resources.Actions_ShowHistory_Tooltip),
        new HotKeyAction(
            "AI",
            () => $"🤖{Lang.Resources.Actions_AI_Name}",
            () => Lang.Resources.Actions_AI_Tooltip),
        new HotKeyAction(
            "AutoTranscribe",
            () => $"♾️{Lang.Resources.Actions_AutoTranscribe_Name}",
            () => Lang.Resources.Actions_AutoTranscribe_Tooltip),
    };

    /// <summary>
    /// Kept as delegates, so Name and Tooltip read the resource on every access instead of fixing
    /// the text at type initialization.
    /// </summary>
    private readonly Func<string> _getName;
    private readonly Func<string> _getTooltip;

    public string Action { get; }
    
    public string Name => _getName.Invoke();
    
    public string Tooltip => _getTooltip.Invoke();

    public HotKeyAction(string action, Func<string> getName, Func<string> getTooltip)
    {
        _getName = getName;
        _getTooltip = getTooltip;
        this.Action = action;
    }

    public static HotKeyAction Get(string action)
    {
        // Matching is exact and case-sensitive, so "ai" finds nothing and yields Transcribe.
        return Items.FirstOrDefault(x => x.Action == action) ?? Items.First();
    }
    
    public override string ToString() => Name;
}
