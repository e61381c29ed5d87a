/*
 * View model for the substitutions editor. It mirrors the rows of the base collection editor into
 * the substitution list held by the options manager and shows a live preview from the text
 * preprocessor. On activation it waits for the user configs preload, then fills the rows from
 * stored settings. Each add, remove or edit is written back by row index, marks the settings
 * changed and refreshes the preview.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Avalonia.Threading;
using NLog;
using ReactiveUI;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.Settings.Fragments;

/// <summary>
/// Represents the view model for the substitutions editing view.
/// </summary>
internal sealed class SubstitutionsEditorViewModel : CollectionEditorViewModel<SubstitutionItem>, IActivatableViewModel
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAppOptionsManager _appOptionsManager;
    private readonly TextPreprocessor _textPreprocessor;
    private readonly UserConfigsService _userConfigsService;
    private string _testInput = string.Empty;
    private string _testOutput = string.Empty;

    private bool _isBusy;

    /// <summary>
    /// Gets the activator for the view model.
    /// </summary>
    public ViewModelActivator Activator { get; } = new();

    public SubstitutionsEditorViewModel(IAppOptionsManager appOptionsManager, TextPreprocessor textPreprocessor, UserConfigsService userConfigsService)
    {
        _appOptionsManager = appOptionsManager;
        _textPreprocessor = textPreprocessor;
        _userConfigsService = userConfigsService;

        this.WhenActivated(disposables =>
        {
            // Reload is queued on the UI thread and not awaited, so activation returns at once.
            _ = Dispatcher.UIThread.InvokeAsync(ReloadAsync);

            Disposable.Create(() =>
            {
            }).DisposeWith(disposables);
        });
    }

    private async Task ReloadAsync()
    {
        Logger.Debug("OnLoadedAsync");
        var task = _userConfigsService.PreLoadTask;
        // While the preload is still running, the rows are cleared and IsBusy is set. A finished
        // task skips straight past this block.
        if (!task.IsCompleted)
        {
            Clear();
            IsBusy = true;
            await task;
        }

        IsBusy = false;

        // Rebuilds from settings only when every row is empty, which includes having no rows, so
        // rows that hold text are kept.
        if (Items.All(x => x.IsEmpty))
        {
            Items.Clear();
            Init();
        }
    }

    /// <inheritdoc />
    protected override void InitInternal()
    {
        var options = _appOptionsManager.Substitutions.Load();
        // Empty pairs are removed from the loaded list itself, so stored positions stay aligned
        // with the rows added next.
        options.Items.RemoveAll(x => x.IsEmpty());
        options.Items.ForEach(x => AddItem(new SubstitutionItem(0, x.Match, x.Replace)));
    }

    /// <inheritdoc />
    protected override SubstitutionItem CreateEmpty()
    {
        return new SubstitutionItem(0, "", "");
    }

    /// <inheritdoc />
    protected override void OnAdded(SubstitutionItem item)
    {
        base.OnAdded(item);
        _appOptionsManager.Substitutions.Load().Items.Add(new SubstitutionPair(item.Match, item.Replace));
        _appOptionsManager.Substitutions.Changed(false);
        UpdateTestOutput();
    }

    /// <inheritdoc />
    protected override void OnRemoved(SubstitutionItem item)
    {
        base.OnRemoved(item);
        var options = _appOptionsManager.Substitutions.Load();
        // If the index is outside the stored list, the error is logged and the rows are rebuilt
        // from settings instead of being saved.
        try
        {
            options.Items.RemoveAt(item.Index);
        }
        catch (Exception e)
        {
            Logger.Error(e, "failed to remove element with index: {index}. let's reload", item.Index);
            Clear();
            Init();
            return;
        }

        _appOptionsManager.Substitutions.Changed(false);
        UpdateTestOutput();
    }

    /// <inheritdoc />
    protected override void OnItemPropertyChanged(SubstitutionItem item)
    {
        // Edits raised while the base class is initializing are ignored, so loading rows does not
        // write them back.
        if (IsInit)
        {
            return;
        }

        var options = _appOptionsManager.Substitutions.Load();
        // Replaces the pair at the row's index. For example, with 2 stored pairs an edit to row 1
        // replaces pair 1, while row 2 is appended as a third pair.
        if (options.Items.Count > item.Index)
        {
            options.Items.RemoveAt(item.Index);
        }
        options.Items.Insert(item.Index, new SubstitutionPair(item.Match, item.Replace));
        _appOptionsManager.Substitutions.Changed(false);
        UpdateTestOutput();
    }

    /// <summary>
    /// Gets or sets the input used for testing.
    /// </summary>
    public string TestInput
    {
        get => _testInput;
        set
        {
            this.RaiseAndSetIfChanged(ref _testInput, value);
            UpdateTestOutput();
        }
    }

    private void UpdateTestOutput()
    {
        // Runs after every list write and every input change, so the preview always reflects the
        // current state.
        TestOutput = _textPreprocessor.Process(TestInput);
    }

    /// <summary>
    /// Gets or sets the output from the <see cref="TextPreprocessor"/> for testing.
    /// </summary>
    public string TestOutput
    {
        get => _testOutput;
        set => this.RaiseAndSetIfChanged(ref _testOutput, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        set => this.RaiseAndSetIfChanged(ref _isBusy, value);
    }
}
