/*
 * Holds the view model of each main-window tab, passes on the answers from the two permission
 * dialogs, and rebuilds the action-button row whenever the selected tab changes. The
 * SelectedTabIndex setter maps the index to a tab view model, and if that model offers actions,
 * its buttons replace the current ones. Dispose passes disposal on to four of the child view
 * models.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ReactiveUI;
using VoiceHotKey.UI.About;
using VoiceHotKey.UI.Account;
using VoiceHotKey.UI.AI;
using VoiceHotKey.UI.Files;
using VoiceHotKey.UI.History;
using VoiceHotKey.UI.Permissions;
using VoiceHotKey.UI.Settings;
using VoiceHotKey.UI.Settings.Fragments;
using VoiceHotKey.Utils;

namespace VoiceHotKey.ViewModels;

internal sealed class MainViewModel : ReactiveObject, IDisposable
{
    private readonly IUpdatesManagement _updatesManagement;
    private int _selectedTabIndex;

    public SettingsTabViewModel SettingsTabViewModel { get; }
    public AccountViewModel AccountViewModel { get; }
    public SettingsViewModel SettingsViewModel { get; }
    public AboutViewModel AboutViewModel { get; }
    public HistoryViewModel HistoryViewModel { get; }
    public AITabViewModel AITabViewModel { get; }
    public SubstitutionsEditorViewModel SubstitutionsEditorViewModel { get; }
    public FilesViewModel FilesViewModel { get; }
    public StartupPermissionViewModel StartupPermissionViewModel { get; }
    public KeyboardPermissionViewModel KeyboardPermissionViewModel { get; }

    /// <summary>
    /// Raised with the user's answer when a permission dialog's button is clicked.
    /// </summary>
    public event EventHandler<bool>? StartupPermissionDialogClosed;
    /// <summary>
    /// Same as StartupPermissionDialogClosed, for the keyboard permission dialog.
    /// </summary>
    public event EventHandler<bool>? KeyboardPermissionDialogClosed;

    /// <summary>
    /// The OK button: closes the main window, which closes or minimizes as the options say.
    /// </summary>
    public ICommand CloseCommand { get; } = ReactiveCommand.Create(() => AvaloniaUtils.GetMainWindowOrDefault()?.Close());

    public ObservableCollection<ActionButtonViewModel> ActionButtons { get; } = [];


    public MainViewModel(FilesViewModel filesViewModel, AccountViewModel accountViewModel, SettingsViewModel settingsViewModel, SettingsTabViewModel settingsTabViewModel, AITabViewModel aiTabViewModel,  HistoryViewModel historyViewModel, AboutViewModel aboutViewModel, IUpdatesManagement updatesManagement, SubstitutionsEditorViewModel substitutionsEditorViewModel,
        StartupPermissionViewModel startupPermissionViewModel, KeyboardPermissionViewModel keyboardPermissionViewModel)
    {
        SettingsTabViewModel = settingsTabViewModel;
        _updatesManagement = updatesManagement;
        FilesViewModel = filesViewModel;
        AccountViewModel = accountViewModel;
        SettingsViewModel = settingsViewModel;
        HistoryViewModel = historyViewModel;
        AboutViewModel = aboutViewModel;
        AITabViewModel = aiTabViewModel;
        SubstitutionsEditorViewModel = substitutionsEditorViewModel;
        StartupPermissionViewModel = startupPermissionViewModel;
        KeyboardPermissionViewModel = keyboardPermissionViewModel;
        // The dialogs' Clicked events are raised again with this view model as sender, so
        // listeners subscribe here and not on each permission view model.
        startupPermissionViewModel.Clicked += (_, granted) => StartupPermissionDialogClosed?.Invoke(this, granted);
        keyboardPermissionViewModel.Clicked += (_, granted) => KeyboardPermissionDialogClosed?.Invoke(this, granted);
    }

    /// <summary>
    /// Same text as the tray tooltip, built on every read.
    /// </summary>
    public string Title => $"VoiceHotKey v{_updatesManagement.GetFormattedVersion()}" + (_updatesManagement.IsInstalled() ? "" : " NOT INSTALLED");

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedTabIndex, value);
            // The clear and refill run after RaiseAndSetIfChanged whether or not it raised, so
            // setting the same index again still rebuilds the buttons from a fresh GetActions
            // call.
            ActionButtons.Clear();

            if (GetSelectedItem(value) is IHaveActions haveActions)
            {
                foreach (var action in haveActions.GetActions())
                {
                    ActionButtons.Add(action);
                }
            }
        }
    }

    /// <summary>
    /// Maps a tab index to its view model; indexes not listed, including the Main (account) tab, yield
    /// null and so no buttons.
    /// </summary>
    private ReactiveObject? GetSelectedItem(int index)
    {
        return (MainWindowTabs)index switch
        {
            MainWindowTabs.Settings => SettingsTabViewModel,
            MainWindowTabs.Files => FilesViewModel,
            MainWindowTabs.Substitutions => SubstitutionsEditorViewModel,
            MainWindowTabs.AI => AITabViewModel,
            MainWindowTabs.History => HistoryViewModel,
            MainWindowTabs.About => AboutViewModel,
            _ => null,
        };
    }

    public void Dispose()
    {
        AccountViewModel.Dispose();
        SettingsViewModel.Dispose();
        SubstitutionsEditorViewModel.Dispose();
        HistoryViewModel.Dispose();
    }
}
