/*
 * Builds the action picker for a piece of text and runs the chosen action on it. RefreshRows fills
 * Rows with one row per non-empty group of definitions, then a custom-prompts row ending in an
 * edit button, then a single use-as-is row. ActivateAction passes FinalText to an action, and the
 * result or an error message replaces FinalText after the old text is pushed on _history, which
 * Undo pops. The two editing actions instead trigger a rebuild of all rows, or of the custom
 * items, once their window closes.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Avalonia.Threading;
using DynamicData;
using ReactiveUI;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.UI.ActionSelection.Definitions;
using LocRes = VoiceHotKey.Lang.Resources;

namespace VoiceHotKey.UI.ActionSelection
{
    internal class ActionSelectorViewModel : ReactiveObject
    {
        private readonly AIActionsProvider _aiActionsProvider;
        private readonly IAppOptionsManager _appOptionsManager;
        private readonly AIServersManager _aiServersManager;
        private readonly AIModelsManager _aiModelsManager;
        private readonly VoiceHotKeyBackendClient _backendClient;
        private bool _isBusy;
        private ObservableCollection<ActionRowViewModel> _rows = new();
        private string _finalText = string.Empty;
        /// <summary>
        /// Earlier values of FinalText, most recent on top; filled only in ActivateAction's
        /// callbacks and emptied one step at a time by Undo.
        /// </summary>
        private readonly ConcurrentStack<string> _history = new ();

        public ActionSelectorViewModel(
            AIActionsProvider aiActionsProvider,
            IAppOptionsManager appOptionsManager,
            AIServersManager aiServersManager,
            AIModelsManager aiModelsManager, 
            VoiceHotKeyBackendClient backendClient)
        {
            _aiActionsProvider = aiActionsProvider;
            _appOptionsManager = appOptionsManager;
            _aiServersManager = aiServersManager;
            _aiModelsManager = aiModelsManager;
            _backendClient = backendClient;

            RefreshRows();
        }

        /// <summary>
        /// Updates the custom row in place instead of rebuilding Rows. It finds the first row
        /// holding a custom action or the edit button, strips the custom actions from its front,
        /// and inserts the current ones there in order, so the edit button stays last: [A, B, edit]
        /// with one custom prompt C becomes [C, edit]. With no such row it does nothing.
        /// </summary>
        private void RefreshCustomItems()
        {
            var row = Rows.FirstOrDefault(x => x.Items.Any(i => i is AIServerActionViewModel || i is EditPromptsAction));
            if (row == null)
            {
                return;
            }

            // Stops at the first item that is not a custom action, which in the row built by
            // RefreshRows is the edit button.
            while (row.Items.Count > 0 && row.Items[0] is AIServerActionViewModel)
            {
                row.Items.RemoveAt(0);
            }

            var customActions = _aiActionsProvider.GetCustom();
            if (customActions.Length > 0)
            {
                int index = 0;
                foreach (var action in customActions
                    .Select(
                        x => new AIServerActionViewModel(
                            x.Item,
                            _aiModelsManager,
                            _aiServersManager,
                            _backendClient,
                            _appOptionsManager)))
                {
                    row.Items.Insert(index, action);
                    index += 1;
                }
            }
        }

        private void RefreshRows()
        {
            // Clears the existing collection instead of assigning a new one, so the Rows setter
            // and its notification are not used.
            Rows.Clear();

            foreach (var definitionRow in _aiActionsProvider.GetActions())
            {
                if (definitionRow.Length == 0)
                {
                    continue;
                }

                // The header comes from the first definition only, with a colon appended, or stays
                // empty.
                var row = new ActionRowViewModel
                {
                    Header = string.IsNullOrEmpty(definitionRow[0].Header) ? string.Empty : definitionRow[0].Header + ":",
                    Items = new ObservableCollection<ActionViewModel>(
                        definitionRow
                        .Select(definition =>
                        {
                            if (definition is AIDefaultActionDefinition def)
                            {
                                return new AIServerDefaultActionViewModel(
                                    def,
                                    _aiServersManager,
                                    _backendClient,
                                    _appOptionsManager);
                            }
                            if (definition is LocalActionDefinition localDef)
                            {
                                return new LocalActionViewModel(localDef);
                            }
                            // Definitions of any other kind map to the None sentinel and are
                            // dropped by the Where below.
                            return ActionViewModel.None;
                        })
                        .Where(x => x != ActionViewModel.None))
                };

                // Checked against the definitions, not the view models, so a hidden definition of
                // an unmapped kind still adds the show-more button.
                if (definitionRow.Any(x => !x.IsVisible))
                {
                    row.Items.Add(new ShowMoreActionViewModel(row));
                }

                // A definition whose resolved id starts with translate_ adds the button that edits
                // the translation languages; that action's callback rebuilds all rows.
                if (definitionRow.Any(x => x.ResolveId().StartsWith("translate_")))
                {
                    row.Items.Add(new EditTranslateLanguagesAction());
                }

                Rows.Add(row);
            }

            var custom = _aiActionsProvider.GetCustom();
            Rows.Add(
                new ActionRowViewModel
                {
                    Header = LocRes.Custom + ":",
                    Items = new ObservableCollection<ActionViewModel>(
                        custom
                        .Select(x => new AIServerActionViewModel(
                            x.Item,
                            _aiModelsManager,
                            _aiServersManager,
                            _backendClient,
                            _appOptionsManager)))
                        {
                            // The collection initializer runs after the constructor copies the
                            // custom actions, so the edit button lands last, the layout
                            // RefreshCustomItems relies on.
                            new EditPromptsAction()
                        }
                });

            // A plain ActionViewModel returns the text unchanged and resolves to an empty id, so
            // choosing it never updates LastPromptId.
            Rows.Add(
                new ActionRowViewModel
                {
                    Items = new ObservableCollection<ActionViewModel>
                    {
                        new ("📌" + LocRes.UseAsIs)
                    }
                });
        }

        public ObservableCollection<ActionRowViewModel> Rows
        {
            get => _rows;
            set => this.RaiseAndSetIfChanged(ref _rows, value);
        }

        public Exception? Error { get; private set; }

        public string TextLang { get; init; }

        public string FinalText
        {
            get => _finalText;
            set
            {
                _finalText = value;
                // Raises the change even when the value is unchanged, unlike the other properties.
                this.RaisePropertyChanged(nameof(FinalText));
            }
        }

        public void Undo()
        {
            if (_history.TryPop(out var previousText))
            {
                FinalText = previousText;
            }
        }

        public bool IsActivated { get; private set; }

        public bool IsBusy
        {
            get => _isBusy;
            private set => this.RaiseAndSetIfChanged(ref _isBusy, value);
        }

        public void ActivateAction(ActionViewModel action, bool inPlace, Action close)
        {
            // IsActivated has no change notification; both flags are reset in whichever callback
            // the action calls.
            IsBusy = true;
            IsActivated = true;

            action.Activate(
                FinalText,
                TextLang,
                result =>
                {
                    IsBusy = false;
                    IsActivated = false;

                    // Editing actions hand back the text unchanged, so the text and history are
                    // left alone and only the rows are refreshed.
                    if (action is EditTranslateLanguagesAction)
                    {
                        RefreshRows();
                        return;
                    }

                    if (action is EditPromptsAction)
                    {
                        RefreshCustomItems();
                        return;
                    }

                    // Stores the chosen action's id as the last prompt and reports the options
                    // change; actions with an empty id, such as the base and cancel actions, are
                    // skipped.
                    var id = action.ResolveId();
                    if (!string.IsNullOrEmpty(id))
                    {
                        _appOptionsManager.AI.Load().LastPromptId = id;
                        _appOptionsManager.AI.Changed(true);
                    }

                    // Runs the update synchronously on the UI thread, since the callback may come
                    // from the backend request's continuation. Example: FinalText "abc" with
                    // result "ABC" pushes "abc" and shows "ABC", and Undo brings back "abc".
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        _history.Push(FinalText);
                        FinalText = result;
                        if (!inPlace)
                        {
                            close();
                        }
                    });
                },
                exception =>
                {
                    IsBusy = false;
                    IsActivated = false;

                    // On failure the error message replaces the text; the text is pushed first, so
                    // Undo restores it.
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        Error = exception;
                        _history.Push(FinalText);
                        FinalText = exception.Message;
                        if (!inPlace)
                        {
                            close();
                        }
                    });
                });
        }
    }
}
