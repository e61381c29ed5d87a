/*
 * Edits the AI prompts, the cursor-position flag and the translate languages, all kept in the AI
 * options. The prompt list is built from the stored items in the constructor, and rebuilt on each
 * activation once the configs loaded after sign-in are ready. Each item is watched: adding,
 * removing or moving an item, or editing its title, prompt or model, writes the whole list back.
 * Prompt changes mark the file for a deferred save, while the cursor flag is written at once.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using Avalonia.Threading;
using NLog;
using ReactiveUI;
using VoiceHotKey.Platforms;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;
using VoiceHotKey.UI.Settings.Fragments;

namespace VoiceHotKey.UI.AI;

/// <summary>
/// The AI tab (and the prompt and language editors of the action selector): custom prompts with
/// their models, the cursor-position option and the translate languages. Every change is saved
/// into the AI options at once.
/// </summary>
internal sealed class AITabViewModel : ReactiveObject, IActivatableViewModel, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAppOptionsManager _appOptionsManager;
    private readonly UserConfigsService _userConfigsService;
    /// <summary>
    /// True only while activation waits for the sign-in configs.
    /// </summary>
    private bool _isBusy;

    public ViewModelActivator Activator { get; } = new();

    public AITabViewModel(IAppOptionsManager appOptionsManager, AIModelsManager aiModelsManager, UserConfigsService userConfigsService, IPlatform platform)
    {
        _appOptionsManager = appOptionsManager;
        _userConfigsService = userConfigsService;

        Models = new AIModelsViewModel(aiModelsManager);
        TranslateLanguagesEditorViewModel = new LanguagesEditorViewModel(new TranslateLanguagesEditorLanguagesProvider(appOptionsManager, platform), platform);

        AddCommand = ReactiveCommand.Create(Add);
        RemoveCommand = ReactiveCommand.Create<AITabItemViewModel>(Remove);

        // Items exist before the view activates; each activation rebuilds them again.
        Load();

        this.WhenActivated(disposables =>
        {
            // Posted to the UI thread because ReloadAsync rebuilds the bound collection; the
            // returned task is not awaited here.
            _ = Dispatcher.UIThread.InvokeAsync(ReloadAsync);
            Disposable.Empty.DisposeWith(disposables);
        });
    }

    public ObservableCollection<AITabItemViewModel> Items { get; } = new();

    public AIModelsViewModel Models { get; }

    public LanguagesEditorViewModel TranslateLanguagesEditorViewModel { get; }

    public ReactiveCommand<Unit, Unit> AddCommand { get; }

    public ReactiveCommand<AITabItemViewModel, Unit> RemoveCommand { get; }

    public bool IsBusy
    {
        get => _isBusy;
        private set => this.RaiseAndSetIfChanged(ref _isBusy, value);
    }

    public bool CursorPosition
    {
        get => _appOptionsManager.AI.Load().CursorPosition;
        set
        {
            _appOptionsManager.AI.Load().CursorPosition = value;
            // Written to the file at once, unlike the prompt list.
            _appOptionsManager.AI.Changed(true);
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Waits for the configs downloaded after sign-in, then shows the stored prompts again with the
    /// models the current plan offers.
    /// </summary>
    private async Task ReloadAsync()
    {
        var task = _userConfigsService.PreLoadTask;
        // Busy shows only while the configs are still loading.
        if (!task.IsCompleted)
        {
            IsBusy = true;
            await task;
        }

        IsBusy = false;
        Models.Invalidate();
        // Rebuilds the item view models from the stored DTOs.
        Load();
    }

    private void Load()
    {
        // Handlers are removed before clearing, so old items no longer trigger saves.
        foreach (var item in Items)
        {
            item.PropertyChanged -= ItemOnPropertyChanged;
        }

        Items.Clear();
        foreach (var dto in _appOptionsManager.AI.Load().Items)
        {
            Attach(new AITabItemViewModel(Models, dto));
        }
    }

    private void Attach(AITabItemViewModel item)
    {
        item.PropertyChanged += ItemOnPropertyChanged;
        Items.Add(item);
    }

    private void Add()
    {
        Attach(new AITabItemViewModel(Models));
        Save();
    }

    private void Remove(AITabItemViewModel item)
    {
        item.PropertyChanged -= ItemOnPropertyChanged;
        Items.Remove(item);
        Save();
    }

    /// <summary>
    /// Puts the item at the given place (drag and drop) and saves the new order.
    /// </summary>
    public void Move(AITabItemViewModel item, int newIndex)
    {
        var oldIndex = Items.IndexOf(item);
        // Unknown items, out-of-range targets and moves to the same place change nothing and skip
        // the save. Example: with three items, moving the first to index 2 gives the order second,
        // third, first.
        if (oldIndex < 0 || newIndex < 0 || newIndex >= Items.Count || oldIndex == newIndex)
        {
            return;
        }

        Items.Move(oldIndex, newIndex);
        Save();
    }

    private void ItemOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other property changes, such as IsDragging during a drag, do not save.
        if (e.PropertyName is nameof(AITabItemViewModel.Title) or nameof(AITabItemViewModel.Prompt) or nameof(AITabItemViewModel.Model))
        {
            Save();
        }
    }

    private void Save()
    {
        Logger.Debug("Save {count} prompts", Items.Count);
        // Items that fail ShouldSave are left out of the stored list but stay in Items.
        _appOptionsManager.AI.Load().Items = Items.Where(x => x.ShouldSave()).Select(x => x.ToDto()).ToArray();
        // False marks a pending save, which OptionsStore writes once changes stop for its quiet
        // period, so typing in a prompt does not write the file on every keystroke.
        _appOptionsManager.AI.Changed(false);
    }

    public void Dispose()
    {
        // Unhooks every item so this view model no longer saves.
        foreach (var item in Items)
        {
            item.PropertyChanged -= ItemOnPropertyChanged;
        }

        TranslateLanguagesEditorViewModel.Dispose();
    }
}
