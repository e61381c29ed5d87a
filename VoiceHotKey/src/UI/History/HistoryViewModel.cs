/*
 * Shows the recording history as a list of item view models and keeps that list in step with new
 * saves. It also offers per-item play, stop, transcribe and remove commands, plus a clear action.
 * On activation it subscribes to the service's ItemSaved event and queues a reload on the UI
 * thread; deactivation or Dispose unsubscribes. The shared IsBusy flag drives the canExecute of
 * every command and of the clear action, so a running transcription or clear disables them all.
 * Playback is tracked through one remembered item, so starting one recording stops the previous
 * one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using ReactiveUI;
using VoiceHotKey.Lang;
using VoiceHotKey.Pipelines;
using VoiceHotKey.Platforms.Audio;
using VoiceHotKey.Services.History;
using VoiceHotKey.Utils;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.UI.History;

internal sealed class HistoryViewModel : ReactiveObject, IActivatableViewModel, IDisposable, IHaveActions
{
    public ViewModelActivator Activator { get; } = new();
    
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    private readonly HistoryService _historyService;
    private readonly NotificationService _notificationService;
    private readonly IAudioFactory _audioFactory;

    private readonly PipelinesFactory _pipelinesFactory;
    private bool _isEmpty;
    /// <summary>
    /// The item whose playback was last started; Stop halts it before any other item plays.
    /// </summary>
    private HistoryItemViewModel? _playingItem;

    public HistoryViewModel(HistoryService historyService, NotificationService notificationService, IAudioFactory audioFactory,
        PipelinesFactory pipelinesFactory)
    {
        _historyService = historyService;
        _notificationService = notificationService;
        _audioFactory = audioFactory;
        _pipelinesFactory = pipelinesFactory;
        _items = new ObservableCollection<HistoryItemViewModel>();
        IsEmpty = true;
        
        // Each command can run only while IsBusy is false.
        PlayCommand = ReactiveCommand.Create<HistoryItemViewModel>(Play, this.WhenAnyValue(x => x.IsBusy, x => !x));
        StopCommand = ReactiveCommand.Create<HistoryItemViewModel>(Stop, this.WhenAnyValue(x => x.IsBusy, x => !x));
        TranscribeCommand = ReactiveCommand.CreateFromTask<HistoryItemViewModel>(Transcribe, this.WhenAnyValue(x => x.IsBusy, x => !x));
        RemoveCommand = ReactiveCommand.CreateFromTask<HistoryItemViewModel>(RemoveAsync, this.WhenAnyValue(x => x.IsBusy, x => !x));
        
        this.WhenActivated(disposables =>
        {
            _historyService.ItemSaved += HistoryServiceOnItemSaved;
            // The reload is queued on the UI thread and not awaited, so activation returns before
            // the list is filled.
            Dispatcher.UIThread.InvokeAsync(ReloadAsync);
            Disposable.Create(() => _historyService.ItemSaved -= HistoryServiceOnItemSaved).DisposeWith(disposables);
        });
    }

    public async Task ClearAsync()
    {
        if (IsBusy)
        {
            return;
        }
        
        try
        {
            // Declining leaves before IsBusy is set; the finally block still writes false, which
            // changes nothing.
            if (!await _notificationService.Confirm(Resources.ReallyClearHistory))
            {
                return;
            }
            IsBusy = true;
            // Clearing runs off the UI thread, then ReloadAsync swaps in a fresh collection and
            // leaves IsEmpty true if the service returns nothing.
            await Task.Run(_historyService.ClearHistory);
            Items.Clear();
            await ReloadAsync();
        }
        catch (Exception e)
        {
            _notificationService.Error(e);
        }
        finally
        {
            IsBusy = false;
        }
    }
    
    private void HistoryServiceOnItemSaved(object? sender, HistoryItem e)
    {
        // The update runs synchronously on the UI thread, so the collection is only changed there.
        Dispatcher.UIThread.Invoke(() =>
        {
            var index = -1;
            var items = Items;
            // The search matches by file path: a save for a path already at index 2 replaces index
            // 2 in place, while an unknown path is inserted at the top.
            for (var i = 0; i < items.Count; i++)
            {
                if (items[i].HistoryItem.FilePath == e.FilePath)
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
            {
                items.RemoveAt(index);
                items.Insert(index, new HistoryItemViewModel(e, _audioFactory, _notificationService));
            }
            else
            {
                items.Insert(0, new HistoryItemViewModel(e, _audioFactory, _notificationService));
            }
            IsEmpty = false;
        });
    }
    
    public bool IsBusy
    {
        get => _isBusy;
        set => this.RaiseAndSetIfChanged(ref _isBusy, value);
    }

    public ObservableCollection<HistoryItemViewModel> Items
    {
        get => _items;
        private set => this.RaiseAndSetIfChanged(ref _items, value);
    }
    bool _isBusy;
    ObservableCollection<HistoryItemViewModel> _items;

    public bool IsEmpty
    {
        get => _isEmpty;
        private set => this.RaiseAndSetIfChanged(ref _isEmpty, value);
    }

    public ReactiveCommand<HistoryItemViewModel, Unit> RemoveCommand { get; }

    public ReactiveCommand<HistoryItemViewModel, Unit> PlayCommand { get; }

    public ReactiveCommand<HistoryItemViewModel, Unit> StopCommand { get; }

    public ReactiveCommand<HistoryItemViewModel, Unit> TranscribeCommand { get; }


    public async Task Transcribe(HistoryItemViewModel item)
    {
        IsBusy = true;
        try
        {
            // A null argument stops only the tracked playing item.
            Stop(null);
            // Both usings are disposed after the pipeline finishes or throws, ending the forced
            // minimize and the file context.
            using var token = Global.ForceMinimizeWindow();
            using var pipelineContext = _pipelinesFactory.FileContext(item.HistoryItem.FilePath);
            await _pipelinesFactory.TranscribeFilePipeline().InvokeAsync(pipelineContext);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task RemoveAsync(HistoryItemViewModel item)
    {
        try
        {
            // The service removal comes first, so if it throws, the list is left unchanged and the
            // error is shown.
            _historyService.Remove(item.HistoryItem);
            Items.Remove(item);
            // Reloading an empty list lets ReloadAsync recompute IsEmpty.
            if (Items.Count == 0)
            {
                await ReloadAsync();
            }
        }
        catch (Exception e)
        {
            _notificationService.Error(e);
        }
    }

    public void Play(HistoryItemViewModel item)
    {
        try
        {
            // Stopping both the target and the previously playing item keeps at most one recording
            // playing.
            Stop(item);
            _playingItem = item;
            item.Play();
        }
        catch (Exception e)
        {
            _notificationService.Error(e, Resources.FailedToPlayThisRecording);
        }
    }

    public void Stop(HistoryItemViewModel? item)
    {
        try
        {
            // When item is also the tracked item, Stop is called on it twice.
            item?.Stop();
            _playingItem?.Stop();
            _playingItem = null;
        }
        catch (Exception e)
        {
            _notificationService.Error(e);
        }
    }

    public async Task ReloadAsync()
    {
        // IsEmpty stays true unless the service yields at least one item.
        IsEmpty = true;
        var items = new List<HistoryItemViewModel>();
        var swTimestamp = Stopwatch.GetTimestamp();
        await foreach (var item in _historyService.GetAsync())
        {
            // The check runs before adding, so up to 301 items are kept: after the 301st is added,
            // Count is 301 and the next item breaks the loop.
            if (items.Count > 300)
            {
                break;
            }
            IsEmpty = false;
            items.Add(new HistoryItemViewModel(item, _audioFactory, _notificationService));
        }
        Logger.Debug("History load took {time}", StopwatchUtils.GetElapsedTime(swTimestamp));
        // The whole collection is replaced at once, raising a single property change instead of
        // one per item.
        Items = new ObservableCollection<HistoryItemViewModel>(items);
    }

    public void Dispose()
    {
        // Removing a handler that was never subscribed, or was already removed on deactivation,
        // has no effect.
        _historyService.ItemSaved -= HistoryServiceOnItemSaved;
    }

    public IEnumerable<ActionButtonViewModel> GetActions()
    {
        // A new clear command is built on each enumeration, gated by the same IsBusy condition.
        yield return new ActionButtonViewModel(Resources.ClearHistory, ReactiveCommand.CreateFromTask(ClearAsync, this.WhenAnyValue(x => x.IsBusy, x => !x)));
    }
}
