/*
 * View model for one hot-key row. It unpacks a HotKeyRecord into editable keys, mouse button,
 * action, hold option and AI option, and ToRecord packs them back into a record. Changing Action
 * decides whether the hold option applies and rebuilds the option list from the AI actions
 * provider. Keys and MouseKey each rebuild the combined HotKeyValue, and the setters notify the
 * computed properties that depend on them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Avalonia.Input;
using JetBrains.Annotations;
using ReactiveUI;
using VoiceHotKey.Extensions;
using VoiceHotKey.Lang;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.Settings;
using VoiceHotKey.UI.ActionSelection;
using VoiceHotKey.UI.Settings.Fragments;
using VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.UI.Settings;

internal sealed class HotKeyItemOption : ViewModelBase
{
    public string Id { get; }
    
    public string Name { get; }
    
    public HotKeyItemOption(string id, string name)
    {
        Id = id;
        Name = name;
    }
    
    public override string ToString()
    {
        return Name;
    }
}

internal sealed class HotKeyItem : ViewModelBase, ICollectionItem, INotifyPropertyChanged
{
    private readonly AIActionsProvider _aiActionsProvider;
    private Key[] _keys;
    private MouseButtonKey? _mouseKey;
    private HotKeyAction _action;
    private HotKeyHoldOption _holdOption;
    private HotKeyValue _hotKeyValue;
    private bool _isLast;
    private HotKeyItemOption? _selectedOption;

    [UsedImplicitly]
    public int Index { get; set; }

    public ObservableCollection<HotKeyItemOption> Options { get; set; } = new();

    public HotKeyItem(int index, HotKeyRecord hotKeyRecord, AIActionsProvider aiActionsProvider)
    {
        _aiActionsProvider = aiActionsProvider;
        Index = index;
        // Modifiers come before the other keys, so modifiers [LeftCtrl] and keys [A] give
        // [LeftCtrl, A].
        _keys = hotKeyRecord.ModifierKeys.Concat(hotKeyRecord.Keys).ToArray();
        if (hotKeyRecord.MouseButton != null)
        {
            _mouseKey = new MouseButtonKey(hotKeyRecord.MouseButton.Value, hotKeyRecord.MouseExtraButton);
        }
        _hotKeyValue = new HotKeyValue(_keys, _mouseKey);
        _action = HotKeyAction.Get(hotKeyRecord.Action);
        // For an action that records, a saved Press is turned into Hold, so the item starts on one
        // of the two hold choices; any other action gets Press whatever was saved.
        if (this.SupportsHoldOption)
        {
            _holdOption = HotKeyHoldOption.Get(hotKeyRecord.HoldOption);
            if (_holdOption == HotKeyHoldOption.PressHoldOption)
            {
                 _holdOption = HotKeyHoldOption.Get("Hold");
            }
        }
        else
        {
            _holdOption = HotKeyHoldOption.PressHoldOption;
        }
        // Passes the saved option id so the rebuilt list can reselect it, since nothing is
        // selected yet.
        UpdateOptions(hotKeyRecord.OptionId);
    }

    public bool HasOptions => HotKeyRecord.Actions.HasOptions(Action.Action);

    public string IsHoldContent
    {
        get => IsHold == null ? Resources.Press : Resources.Hold;
    }

    public HotKeyItemOption? SelectedOption
    {
        get => _selectedOption;
        set => this.RaiseAndSetIfChanged(ref _selectedOption, value);
    }

    public bool? IsHold
    {
        get
        {
            // Three states: Hold is true, NoHold is false, and Press or a missing option is null.
            switch (_holdOption?.Option)
            {
                case "Hold":
                    return true;
                case "NoHold":
                    return false;
                default:
                    return null;
            }
        }
        set
        {
            // Null maps to Press only when the action cannot hold. When it can, null falls through
            // to NoHold, just as false does.
            if (value == null && !this.SupportsHoldOption)
            {
                this.HoldOption = HotKeyHoldOption.PressHoldOption;
                return;
            }
            if (value == true)
            {
                this.HoldOption = HotKeyHoldOption.Get("Hold");
                return;
            }
            this.HoldOption = HotKeyHoldOption.Get("NoHold");
        }
    }
    
    /// <summary>
    /// The first row bound to Transcribe is fixed and cannot be deleted.
    /// </summary>
    public bool IsFrozen => Index == 0 && _action.Action == "Transcribe";

    public bool SupportsHoldOption => HotKeyRecord.Actions.IsRecordingRequired(_action.Action);

    public HotKeyHoldOption HoldOption
    {
        get => _holdOption;
        set
        {
            // This is a reference comparison. IsHold and IsHoldContent derive from this value, so
            // they are notified too.
            if (value == _holdOption) return;
            _holdOption = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(IsHold));
            this.RaisePropertyChanged(nameof(IsHoldContent));
        }
    }
    
    public HotKeyAction Action
    {
        get => _action;
        set
        {
            // The steps below run even when the same action is set again; RaiseAndSetIfChanged
            // only skips the assignment and its notification.
            this.RaiseAndSetIfChanged(ref _action, value);
            if (this.SupportsHoldOption)
            {
                // A recording action keeps Hold or NoHold and only replaces Press with Hold; a
                // non-recording action is forced to Press.
                if (Equals(_holdOption, HotKeyHoldOption.PressHoldOption))
                {
                    this.HoldOption = HotKeyHoldOption.Get("Hold");
                }
            }
            else
            {
                this.HoldOption = HotKeyHoldOption.PressHoldOption;
            }
            this.RaisePropertyChanged(nameof(SupportsHoldOption));
            this.RaisePropertyChanged(nameof(HasOptions));
            this.RaisePropertyChanged(nameof(IsFrozen));
            this.RaisePropertyChanged(nameof(CanBeDeleted));
            UpdateOptions();
        }
    }

    internal void UpdateOptions(string? optionId = null)
    {
        if (HasOptions)
        {
            // An existing selection wins over the passed id, which only matters before anything is
            // selected, as in the constructor.
            var currentOptionId = this.SelectedOption?.Id ?? optionId;
            this.Options.Clear();
            // The list is rebuilt in fixed order: the default entry, then every provided action
            // with its groups flattened, then the custom actions.
            this.Options.Add(new HotKeyItemOption(
                "default",
                "💬" + Resources.ShowActionsWindow));
            foreach (var actionDefinition in _aiActionsProvider.GetActions().SelectMany(x => x))
            {
                this.Options.Add(new HotKeyItemOption(
                    actionDefinition.ResolveId(),
                    actionDefinition.ResolveDisplayName()));
            }
            foreach (var actionDefinition in _aiActionsProvider.GetCustom())
            {
                this.Options.Add(new HotKeyItemOption(
                    actionDefinition.ResolveId(),
                    actionDefinition.ResolveDisplayName()));
            }

            if (string.IsNullOrEmpty(currentOptionId))
            {
                this.SelectedOption = Options.First();
            }
            else
            {
                // A kept id that is still offered is reselected. If its action was removed, the
                // selection falls back to the default entry at index 0.
                this.SelectedOption = Options.FirstOrDefault(x => x.Id == currentOptionId) ?? Options.First();
            }
        }
        else
        {
            this.SelectedOption = null;
            this.Options.Clear();
        }
    }

    public MouseButtonKey? MouseKey
    {
        get => _mouseKey;
        set
        {
            // Setting the same button neither rebuilds HotKeyValue nor raises events.
            if (Equals(_mouseKey, value)) return;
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
            // Returns early when HaveSameElements matches, so an equal array raises no events and
            // the stored array is kept.
            if (_keys.HaveSameElements(value)) return;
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
            // Assigned first. The Keys and MouseKey setters below then replace the field with
            // rebuilt instances and raise HotKeyValue themselves. The final call puts the passed
            // instance back, and raises again only if one of those setters ran.
            _hotKeyValue = value;
            this.Keys = value.Keys;
            this.MouseKey = value.MouseKey;
            this.RaiseAndSetIfChanged(ref _hotKeyValue, value);
        }
    }

    public HotKeyRecord ToRecord()
    {
        // An item with no hold option still saves one: Press for an action that does not record,
        // Hold for one that does.
        var holdOption = _holdOption?.Option;
        if (string.IsNullOrEmpty(holdOption))
        {
            if (!this.SupportsHoldOption)
            {
                holdOption = "Press";
            }
            else
            {
                holdOption = "Hold";
            }
        }
        // A mouse button takes precedence over keys, and this record carries no option id.
        if (_mouseKey != null)
        {
            return new HotKeyRecord(_mouseKey.Button, _mouseKey.ExtraButton)
            {
                Action = this.Action.Action,
                HoldOption = holdOption,
            };
        }
        // No keys together with the empty record's action maps to the shared Empty record.
        if (this.Keys.Length == 0 && this.Action.Action == HotKeyRecord.Empty.Action)
        {
            return HotKeyRecord.Empty;
        }
        // Modifiers are split out by IsModifier; for example, [LeftCtrl, A] saves A as a key and
        // LeftCtrl as a modifier. Except also drops repeated keys.
        var modifiers = this.Keys.Where(k => k.IsModifier()).ToArray();
        return new HotKeyRecord(this.Keys.Except(modifiers).ToArray(), modifiers)
        {
            Action = this.Action.Action,
            HoldOption = holdOption,
            OptionId = this.HasOptions ? this.SelectedOption?.Id : null,
        };
    }
    
    public bool IsEmpty => Keys.Length == 0 && _mouseKey == null;
    
    public bool CanBeDeleted => !IsFrozen && !IsLast;

    public bool IsLast
    {
        get => _isLast;
        set
        {
            if (value == _isLast) return;
            _isLast = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(CanBeDeleted));
        }
    }
    
    public override string ToString()
    {
        if (_mouseKey != null)
        {
            return $"{_mouseKey}";
        }
        return string.Join("+", Keys);
    }
}
