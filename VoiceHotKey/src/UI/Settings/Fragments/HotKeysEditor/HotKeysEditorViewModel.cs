/*
 * Keeps the editor rows and the stored HotKeysOptions.Items list in step. Each add, remove or
 * property change of a HotKeyItem is written to the list at the item's Index, followed by
 * HotKeys.Changed(). On each activation, ReloadAsync waits for UserConfigsService.PreLoadTask if
 * it is still running, showing IsBusy meanwhile, then rebuilds the rows through the base class's
 * Clear and Init. UpdateIsLast flags the final row after every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Avalonia.Threading;
using NLog;
using ReactiveUI;
using VoiceHotKey.Activation;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;
using VoiceHotKey.UI.ActionSelection;

namespace VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;

/// <summary>
/// Edits HotKeysOptions.Items row by row: the stored list mirrors the rows, the blank last row
/// included, so a row's Index is its stored position.
/// </summary>
internal sealed class HotKeysEditorViewModel : CollectionEditorViewModel<HotKeyItem>, IActivatableViewModel
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAppOptionsManager _appOptionsManager;
    private readonly AIActionsProvider _aiActionsProvider;
    private readonly EditorSharedContext _editorSharedContext;
    private readonly ActivationMonitor _activationMonitor;
    private readonly UserConfigsService _userConfigsService;
    /// <summary>
    /// True only while the preloaded configs are still being awaited.
    /// </summary>
    private bool _isBusy;

    public ViewModelActivator Activator { get; } = new();

    public HotKeysEditorViewModel(IAppOptionsManager appOptionsManager, AIActionsProvider aiActionsProvider,
        EditorSharedContext editorSharedContext, ActivationMonitor activationMonitor, UserConfigsService userConfigsService)
    {
        _appOptionsManager = appOptionsManager;
        _aiActionsProvider = aiActionsProvider;
        _editorSharedContext = editorSharedContext;
        _activationMonitor = activationMonitor;
        _userConfigsService = userConfigsService;

        // Rebuilt on every activation, so hotkeys downloaded after sign-in show up.
        this.WhenActivated(disposables =>
        {
            // Posted to the UI thread and not awaited, so activation does not wait for the reload.
            _ = Dispatcher.UIThread.InvokeAsync(ReloadAsync);
            // There is nothing to undo on deactivation; the empty disposable only fills the
            // WhenActivated slot.
            Disposable.Empty.DisposeWith(disposables);
        });
    }

    public IReadOnlyCollection<HotKeyAction> Actions => HotKeyAction.Items;

    public bool IsBusy
    {
        get => _isBusy;
        set => this.RaiseAndSetIfChanged(ref _isBusy, value);
    }

    /// <summary>
    /// Hotkeys stay silent while one is being captured; dispose the token to turn them back on.
    /// </summary>
    public IDisposable DisableActivation() => _activationMonitor.Disable();

    private async Task ReloadAsync()
    {
        // Awaited only when unfinished; the rows are cleared first so stale rows do not show while
        // IsBusy is set.
        var task = _userConfigsService.PreLoadTask;
        if (!task.IsCompleted)
        {
            Clear();
            IsBusy = true;
            await task;
        }

        IsBusy = false;
        // Cleared again before Init so the rows come from the options as they are after loading.
        Clear();
        Init();
        // Marking the last row is no edit, so it is kept out of OnItemPropertyChanged.
        IsInit = true;
        UpdateIsLast();
        IsInit = false;
    }

    protected override void InitInternal()
    {
        var records = _appOptionsManager.HotKeys.Load().Items;
        // Empty records are removed before numbering, so index i is the record's position in this
        // list.
        records.RemoveAll(x => x.IsEmpty());
        for (var i = 0; i < records.Count; i++)
        {
            // For example, with records [A, empty, B], A gets Index 0 and B gets Index 1.
            AddItem(new HotKeyItem(i, records[i], _aiActionsProvider, _editorSharedContext));
        }
    }

    protected override HotKeyItem CreateEmpty()
    {
        return new HotKeyItem(0, HotKeyRecord.Empty, _aiActionsProvider, _editorSharedContext);
    }

    protected override void OnAdded(HotKeyItem item)
    {
        base.OnAdded(item);
        // Appends the new record to the stored list and announces the change.
        _appOptionsManager.HotKeys.Load().Items.Add(item.ToRecord());
        _appOptionsManager.HotKeys.Changed();
        UpdateIsLast();
    }

    protected override void OnRemoved(HotKeyItem item)
    {
        base.OnRemoved(item);
        var records = _appOptionsManager.HotKeys.Load().Items;
        // An Index past the end means the rows and the list are out of step; the rows are rebuilt
        // from the stored list instead of removing some other record.
        if (item.Index >= records.Count)
        {
            Logger.Error("failed to remove hotkey with index: {index}. let's reload", item.Index);
            Clear();
            Init();
            UpdateIsLast();
            return;
        }

        // Removes the record at the row's position in the stored list.
        records.RemoveAt(item.Index);
        _appOptionsManager.HotKeys.Changed();
        UpdateIsLast();
    }

    protected override void OnItemPropertyChanged(HotKeyItem item)
    {
        var records = _appOptionsManager.HotKeys.Load().Items;
        var record = item.ToRecord();
        // An Index at or past Count appends; for example, with 2 stored records, editing the row
        // with Index 2 adds a third record.
        if (records.Count > item.Index)
        {
            records[item.Index] = record;
        }
        else
        {
            records.Add(record);
        }

        _appOptionsManager.HotKeys.Changed();
        UpdateIsLast();
    }

    private void UpdateIsLast()
    {
        // With no rows, LastOrDefault gives null and the loop marks nothing.
        var last = Items.LastOrDefault();
        foreach (var item in Items)
        {
            item.IsLast = ReferenceEquals(item, last);
        }
    }
}
