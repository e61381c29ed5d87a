/*
 * Defines the fixed catalogue of hot key actions that the editor offers. Each action has a stored
 * identifier, and its display name and tooltip are computed each time they are read. Get maps a
 * saved action string back to one of these shared entries, so settings and the UI work with the
 * same instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using VoiceHotKey.Lang;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;

internal sealed class HotKeyAction : ReactiveObject
{
    /// <summary>
    /// Order matters because Get falls back to the first entry, Transcribe, for unknown strings.
    /// Each name is an emoji prefix plus localized text, and the lower case and caps entries also
    /// change the case of that text.
    /// </summary>
    public static readonly IReadOnlyCollection<HotKeyAction> Items =
        [
            new("Transcribe",
                () => EmojiUtils.GetEmoji("Mic") + Resources.Actions_Transcribe_Name,
                () => Resources.Actions_Transcribe_Tooltip),
            new("AI", () => EmojiUtils.GetEmoji("AI") + Resources.Actions_AI_Name, () => Resources.Actions_AI_Tooltip),
            new("CopyAI",
                () => EmojiUtils.GetEmoji("Copy") + Resources.Actions_CopyAI_Name,
                () => Resources.Actions_CopyAI_Tooltip),
            new("TranscribeLowerCase",
                () => EmojiUtils.GetEmoji("LowerCase") + Resources.Actions_TranscribeLowerCase_Name.ToLowerInvariant(),
                () => Resources.Actions_TranscribeLowerCase_Tooltip),
            new("Caps",
                () => EmojiUtils.GetEmoji("UpperCase") + Resources.Actions_Caps_Name.ToUpperInvariant(),
                () => Resources.Actions_Caps_Tooltip),
            new("TranscribeLast",
                () => EmojiUtils.GetEmoji("TranscribeLast") + Resources.Actions_TranscribeLast_Name,
                () => Resources.Actions_TranscribeLast_Tooltip),
            new("ShowHistory",
                () => EmojiUtils.GetEmoji("History") + Resources.Actions_ShowHistory_Name,
                () => Resources.Actions_ShowHistory_Tooltip),
            new("AutoTranscribe",
                () => EmojiUtils.GetEmoji("AutoTranscribe") + Resources.Actions_AutoTranscribe_Name,
                () => Resources.Actions_AutoTranscribe_Tooltip)
        ];

    /// <summary>
    /// Name and Tooltip invoke these delegates on every read, so the text follows whatever the
    /// resource lookup returns at that moment.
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
        Action = action;
    }

    public static HotKeyAction Get(string action)
    {
        // For example, Get("Caps") returns the Caps entry, while Get("Unknown") or Get(null)
        // matches nothing and returns Transcribe.
        return Items.FirstOrDefault(x => x.Action == action) ?? Items.First();
    }

    public override string ToString() => Name;
}
