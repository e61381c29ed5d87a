/*
 * View model for one row of the hot key editor. It turns a saved HotKeyRecord into editable keys,
 * mouse button, action, hold mode and AI option, and ToRecord turns them back into a record.
 * Changing Action re-derives the hold mode and rebuilds Options from the AI actions provider, and
 * changing Keys or MouseKey rebuilds the combined HotKeyValue. Derived flags such as IsEmpty,
 * CanBeDeleted and IsHold are raised by hand from the setters they depend on.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Avalonia.Input;
using ReactiveUI;
using VoiceHotKey.Extensions;
using VoiceHotKey.Lang;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.Settings;
using VoiceHotKey.UI.ActionSelection;

namespace VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;

internal sealed class HotKeyItem : ReactiveObject, ICollectionItem, INotifyPropertyChanged
{
    private readonly AIActionsProvider _aiActionsProvider;
    /// <summary>
    /// Holds modifier and ordinary keys in one array, and ToRecord splits them again with
    /// IsModifier.
    /// </summary>
    private Key[] _keys;
    private MouseButtonKey? _mouseKey;
    private HotKeyAction _action;
    private HotKeyHoldOption _holdOption;
    /// <summary>
    /// Caches the combination of _keys and _mouseKey, and it is rebuilt whenever either setter
    /// changes.
    /// </summary>
    private HotKeyValue _hotKeyValue;
    private bool _isLast;
    private HotKeyItemOption? _selectedOption;
    private ActionContextOption _selectedActionContextOption;
    private LanguageItemViewModel _selectedTranslateLanguage;

    public int Index { get; set; }

    public ObservableCollection<HotKeyItemOption> Options { get; } = [];

    public HotKeyItem(int index, HotKeyRecord hotKeyRecord, AIActionsProvider aiActionsProvider, EditorSharedContext sharedContext)
    {
        _aiActionsProvider = aiActionsProvider;
        Index = index;
        // Modifiers come first, so modifiers [LeftCtrl] with keys [K] give [LeftCtrl, K].
        _keys = hotKeyRecord.ModifierKeys.Concat(hotKeyRecord.Keys).ToArray();
        if (hotKeyRecord.MouseButton != null)
        {
            _mouseKey = new MouseButtonKey(hotKeyRecord.MouseButton.Value, hotKeyRecord.MouseExtraButton);
        }

        _hotKeyValue = new HotKeyValue(_keys, _mouseKey);
        _action = HotKeyAction.Get(hotKeyRecord.Action);
        // The fields are assigned directly here, not through the property setters, so no change
        // notifications fire while the row is being built.
        if (SupportsHoldOption)
        {
            _holdOption = HotKeyHoldOption.Get(hotKeyRecord.HoldOption);
            if (_holdOption == HotKeyHoldOption.PressHoldOption)
            {
                // SupportsHoldOption reset Press to Hold
                _holdOption = HotKeyHoldOption.Get("Hold");
            }
        }
        else
        {
            _holdOption = HotKeyHoldOption.PressHoldOption;
        }
        // This must run after _action is set because HasOptions reads it, and the saved id applies
        // only while nothing is selected yet.
        UpdateOptions(hotKeyRecord.OptionId);

        ActionContextOptions = sharedContext.ActionContextOptions;
        // Falls back to the first entry when the saved id is null or missing, and First throws if
        // the shared list is empty. Languages below use the same pattern, keyed by
        // ContextOptionParam.
        SelectedActionContextOption = ActionContextOptions
                                          .FirstOrDefault(x => x.Id == hotKeyRecord.ContextOptionId) ??
                                      ActionContextOptions.First();

        TranslateLanguages = sharedContext.TranslateLanguages;
        SelectedTranslateLanguage = TranslateLanguages
            .FirstOrDefault(x => x.Key == hotKeyRecord.ContextOptionParam) ??
                                      TranslateLanguages.First();
    }

    public bool HasOptions => HotKeyRecord.Actions.HasOptions(Action.Action);

    /// <summary>
    /// Only Press makes IsHold null, so Hold and NoHold both show the Hold label.
    /// </summary>
    public string IsHoldContent
    {
        get
        {
            if (IsHold == null)
            {
                return Resources.Press;
            }

            return Resources.Hold;
        }
    }

    public bool IsActionContext => SelectedActionContextOption?.Id == ActionContextOption.Action;

    public bool IsTranslateContext => SelectedActionContextOption?.Id == ActionContextOption.Translate;

    public ObservableCollection<LanguageItemViewModel> TranslateLanguages { get; }

    public LanguageItemViewModel SelectedTranslateLanguage
    {
        get => _selectedTranslateLanguage;
        set => this.RaiseAndSetIfChanged(ref _selectedTranslateLanguage, value);
    }

    public ObservableCollection<ActionContextOption> ActionContextOptions { get; }

    /// <summary>
    /// Re-raises both context flags on every assignment, because they are computed from this value.
    /// </summary>
    public ActionContextOption SelectedActionContextOption
    {
        get => _selectedActionContextOption;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedActionContextOption, value);
            this.RaisePropertyChanged(nameof(IsActionContext));
            this.RaisePropertyChanged(nameof(IsTranslateContext));
        }
    }

    public HotKeyItemOption? SelectedOption
    {
        get => _selectedOption;
        set => this.RaiseAndSetIfChanged(ref _selectedOption, value);
    }

    public bool? IsHold
    {
        get => _holdOption?.Option switch
        {
            "Hold" => true,
            "NoHold" => false,
            _ => null
        };
        set
        {
            // Null becomes Press only for actions that do not record. For recording actions, null
            // and false both select NoHold.
            if (value == null && !SupportsHoldOption)
            {
                HoldOption = HotKeyHoldOption.PressHoldOption;
            }
            else if (value == true)
            {
                HoldOption = HotKeyHoldOption.Get("Hold");
            }
            else
            {
                HoldOption = HotKeyHoldOption.Get("NoHold");
            }
        }
    }

    /// <summary>
    /// The first row, when it is bound to Transcribe, is frozen, which makes CanBeDeleted false.
    /// </summary>
    public bool IsFrozen => Index == 0 && _action.Action == "Transcribe";

    public bool SupportsHoldOption => HotKeyRecord.Actions.IsRecordingRequired(_action.Action);

    public HotKeyHoldOption HoldOption
    {
        get => _holdOption;
        set
        {
            if (value == _holdOption)
            {
                return;
            }

            _holdOption = value;
            this.RaisePropertyChanged(nameof(HoldOption));
            this.RaisePropertyChanged(nameof(IsHold));
            this.RaisePropertyChanged(nameof(IsHoldContent));
        }
    }

    public HotKeyAction Action
    {
        get => _action;
        set
        {
            this.RaiseAndSetIfChanged(ref _action, value);
            // Recording actions turn Press into Hold and keep an existing Hold or NoHold, while
            // other actions are forced to Press. UpdateOptions(null) then rebuilds the list and
            // keeps the current selection if it still exists.
            if (SupportsHoldOption)
            {
                if (_holdOption == HotKeyHoldOption.PressHoldOption)
                {
                    HoldOption = HotKeyHoldOption.Get("Hold");
                }
            }
            else
            {
                HoldOption = HotKeyHoldOption.PressHoldOption;
            }
            this.RaisePropertyChanged(nameof(SupportsHoldOption));
            this.RaisePropertyChanged(nameof(HasOptions));
            UpdateOptions(null);
        }
    }

    /// <summary>
    /// The list starts with a default entry that opens the actions window, followed by the
    /// provider's grouped actions flattened in order, then the custom actions. The current
    /// selection takes precedence over optionId, and an id that is not in the new list falls back
    /// to the default entry.
    /// </summary>
    internal void UpdateOptions(string? optionId)
    {
        if (HasOptions)
        {
            // Captured before Clear so that the previous choice can be re-selected after the
            // rebuild.
            var currentOptionId = SelectedOption?.Id ?? optionId;

            Options.Clear();
            Options.Add(new HotKeyItemOption("default", "💬" + Resources.ShowActionsWindow));

            foreach (var actionDefinition in _aiActionsProvider.GetActions().SelectMany(x => x))
            {
                Options.Add(new HotKeyItemOption(actionDefinition.ResolveId(), actionDefinition.ResolveDisplayName()));
            }

            foreach (var customActionDefinition in _aiActionsProvider.GetCustom())
            {
                Options.Add(new HotKeyItemOption(customActionDefinition.ResolveId(), customActionDefinition.ResolveDisplayName()));
            }

            if (string.IsNullOrEmpty(currentOptionId))
            {
                SelectedOption = Options.First();
            }
            else
            {
                SelectedOption = Options.FirstOrDefault(x => x.Id == currentOptionId) ?? Options.First();
            }
        }
        else
        {
            SelectedOption = null;
            Options.Clear();
        }
    }

    public MouseButtonKey? MouseKey
    {
        get => _mouseKey;
        set
        {
            // Static Equals handles null on either side, and an equal value returns early without
            // rebuilding HotKeyValue.
            if (Equals(_mouseKey, value))
            {
                return;
            }
            this.RaiseAndSetIfChanged(ref _mouseKey, value);
            this.RaisePropertyChanged(nameof(IsEmpty));
            this.RaisePropertyChanged(nameof(CanBeDeleted));
            _hotKeyValue = new HotKeyValue(_keys, _mouseKey);
            this.RaisePropertyChanged(nameof(HotKeyValue));
        }
    }

    public Key[] Keys
    {
        get => _keys;
        set
        {
            // When HaveSameElements reports a match, the setter returns without notifying or
            // rebuilding HotKeyValue.
            if (_keys.HaveSameElements(value))
            {
                return;
            }

            this.RaiseAndSetIfChanged(ref _keys, value);
            this.RaisePropertyChanged(nameof(IsEmpty));
            this.RaisePropertyChanged(nameof(CanBeDeleted));
            _hotKeyValue = new HotKeyValue(_keys, _mouseKey);
            this.RaisePropertyChanged(nameof(HotKeyValue));
        }
    }

    public HotKeyValue HotKeyValue
    {
        get => _hotKeyValue;
        set
        {
            // The Keys and MouseKey setters rebuild _hotKeyValue from the parts and raise
            // HotKeyValue themselves. The final call stores value again and raises only if it
            // differs from that rebuilt value.
            _hotKeyValue = value;
            Keys = value.Keys;
            MouseKey = value.MouseKey;
            this.RaiseAndSetIfChanged(ref _hotKeyValue, value);
        }
    }

    /// <summary>
    /// A mouse binding takes priority and writes only the button, action and hold mode. A row with
    /// no keys whose action matches the empty record's action becomes HotKeyRecord.Empty. Otherwise
    /// the keys are split into modifiers and other keys, and the option and context fields are
    /// written only for actions that have options.
    /// </summary>
    public HotKeyRecord ToRecord()
    {
        var hold = _holdOption?.Option;

        // A missing hold mode is filled from the action: Press when no recording is needed,
        // otherwise Hold.
        if (string.IsNullOrEmpty(hold))
        {
            if (!SupportsHoldOption)
            {
                hold = "Press";
            }
            else
            {
                hold = "Hold";
            }
        }

        if (_mouseKey != null)
        {
            return new HotKeyRecord(_mouseKey.Button, _mouseKey.ExtraButton)
            {
                Action = Action.Action,
                HoldOption = hold
            };
        }

        if (Keys.Length == 0 && Action.Action == HotKeyRecord.Empty.Action)
        {
            return HotKeyRecord.Empty;
        }

        var modifierKeys = Keys.Where(k => k.IsModifier()).ToArray();
        // Except also removes duplicate keys from the non-modifier part.
        return new HotKeyRecord(Keys.Except(modifierKeys).ToArray(), modifierKeys)
        {
            Action = Action.Action,
            HoldOption = hold,
            OptionId = HasOptions ? SelectedOption?.Id : null,
            ContextOptionId = HasOptions ? SelectedActionContextOption?.Id : null,
            ContextOptionParam = HasOptions ? SelectedTranslateLanguage?.Key : null
        };
    }

    public bool IsEmpty => Keys.Length == 0 && _mouseKey == null;

    /// <summary>
    /// Neither the frozen Transcribe row nor the last row can be deleted.
    /// </summary>
    public bool CanBeDeleted => !IsFrozen && !IsLast;

    public bool IsLast
    {
        get => _isLast;
        set
        {
            if (value == _isLast)
            {
                return;
            }
            _isLast = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(CanBeDeleted));
        }
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Mouse bindings show the button text, and key bindings are joined with plus signs, for
        // example LeftCtrl+K.
        if (_mouseKey != null)
        {
            return _mouseKey.ToString();
        }

        return string.Join("+", Keys);
    }
}

/// <summary>
/// An entry of the Options list. Its Id is what ToRecord saves as OptionId, and its Name is the
/// text shown.
/// </summary>
internal sealed class HotKeyItemOption : ReactiveObject
{
    public string Id { get; }

    public string Name { get; }

    /// <inheritdoc />
    public HotKeyItemOption(string id, string name)
    {
        Id = id;
        Name = name;
    }

    /// <inheritdoc />
    public override string ToString() => Name;
}
