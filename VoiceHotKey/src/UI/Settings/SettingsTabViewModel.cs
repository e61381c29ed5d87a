/*
 * Backs the settings tab by reading and writing most options straight from their stores, with no
 * local copies to keep in sync. Values held by the app options manager are flushed with Changed
 * after each write. Notification options are persisted with Save on the loaded object. Theme,
 * language and the window-on-startup flag are saved through the UIOptions singleton. Microphone
 * choices are resolved against the shared microphones view model, which is reloaded and monitored
 * only while the view is active.
 */
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using VoiceHotKey.Lang;
using VoiceHotKey.Services;
using VoiceHotKey.Settings;
using VoiceHotKey.UI.Settings.Dialogs;
using VoiceHotKey.Utils;
using VoiceHotKey.Views;

namespace VoiceHotKey.UI.Settings
{
  class SettingsTabViewModel : ReactiveUI.Validation.Helpers.ReactiveValidationObject, IActivatableViewModel
  {
    private UILanguageViewModel _selectedUILanguage;
    private ThemeViewModel _selectedTheme;
    private readonly IAppOptionsManager _appOptionsManager;
    private readonly Pathes _pathes;
    private readonly MicrophonesViewModel _microphonesViewModel;
    public ViewModelActivator Activator { get; } = new ViewModelActivator();

    /// <summary>
    /// Fixed list of three entries; SelectedTheme finds its entry by comparing the AppTheme value.
    /// </summary>
    public ObservableCollection<ThemeViewModel> Themes { get; } = new ObservableCollection<ThemeViewModel>()
    {
        new ThemeViewModel(Resources.SystemTheme, AppTheme.System),
        new ThemeViewModel(Resources.DarkTheme, AppTheme.Dark),
        new ThemeViewModel(Resources.LightTheme, AppTheme.Light)
    };

    public SettingsTabViewModel(IAppOptionsManager appOptionsManager, Pathes pathes, MicrophonesViewModel microphonesViewModel)
    {
      _appOptionsManager = appOptionsManager;
      _pathes = pathes;
      _microphonesViewModel = microphonesViewModel;

      // Built once per instance and sorted by localized name; SelectedUILanguage finds its entry
      // here by culture name.
      UILanguages = new ObservableCollection<UILanguageViewModel>(LanguagesProvider.SupportedUILanguages
        .Select(x => new UILanguageViewModel(x.LocalizedName, x.CultureName))
          .OrderBy(x => x.Name));

      // Blank or whitespace input passes, so the field can be cleared. The getter then shows the
      // default recordings folder. Any other text must name an existing directory after trimming,
      // which matches the trim the setter applies.
      this.ValidationRule(viewModel => viewModel.RecordingsSaveDirectory, path => string.IsNullOrWhiteSpace(path) || IsDirExists(path), Resources.DirNotExistsOrCantBeAccessed);

      // The list is reloaded before both microphone properties are raised, because their getters
      // resolve against that list. Monitoring is stopped through the disposable when the view
      // deactivates.
      this.WhenActivated(disposables =>
      {
        _microphonesViewModel.Reload();
        this.RaisePropertyChanged(nameof(SelectedMicrophone));
        this.RaisePropertyChanged(nameof(SecondarySelectedMicrophone));
        _microphonesViewModel.StartMonitoring();
        Disposable.Create(() => _microphonesViewModel.StopMonitoring()).DisposeWith(disposables);
      });
    }

    /// <summary>
    /// Any exception from the lookup counts as missing. The rule only calls this for non-blank
    /// text, so the path is never null here.
    /// </summary>
    private bool IsDirExists(string path)
    {
      try
      {
        return Directory.Exists(path.Trim());
      }
      catch
      {
        return false;
      }
    }

    public int? DurationThreshold
    {
      get => _appOptionsManager.Transcribe.DurationThreshold;
      set
      {
        // A cleared numeric box arrives as null and is stored as 1; other values, including zero
        // or negatives, are stored unchanged.
        _appOptionsManager.Transcribe.DurationThreshold = (value ?? 1);
        this.RaisePropertyChanged();
        _appOptionsManager.Changed();
      }
    }

    public int? SilenceDurationThreshold
    {
      get => _appOptionsManager.Recording.SilenceDurationThreshold;
      set
      {
        // Same null-to-1 rule as DurationThreshold.
        _appOptionsManager.Recording.SilenceDurationThreshold = value ?? 1;
        this.RaisePropertyChanged();
        _appOptionsManager.Changed();
      }
    }

    public bool RunOnStartUp
    {
      // The stored option is nullable; an unset value reads as false.
      get => _appOptionsManager.System.RunOnStartUp ?? false;
      set
      {
        _appOptionsManager.System.RunOnStartUp = value;
        this.RaisePropertyChanged();
        _appOptionsManager.Changed();
      }
    }

    public bool UseInitialWindow
    {
      get => _appOptionsManager.Activation.UseInitialWindow;
      set
      {
        _appOptionsManager.Activation.UseInitialWindow = value;
        this.RaisePropertyChanged();
        _appOptionsManager.Changed();
      }
    }

    public int? RemindToUseInterval
    {
      get => _appOptionsManager.NotificationsOptions.Load().RemindToUseInterval;
      set
      {
        var notificationOptions = _appOptionsManager.NotificationsOptions.Load();
        // The raw value is compared before clamping. For example, with 5 stored, null becomes 1
        // and 0 also becomes 1. With 1 stored, setting 0 still differs, so 1 is written and saved
        // again.
        if (notificationOptions.RemindToUseInterval != value)
        {
          notificationOptions.RemindToUseInterval = Math.Clamp(value ?? 1, 1, int.MaxValue);
          this.RaisePropertyChanged();
          _appOptionsManager.NotificationsOptions.Save();
        }
      }
    }

    public bool RemindToUse
    {
      get => _appOptionsManager.NotificationsOptions.Load().RemindToUse;
      set
      {
        // No equality check, so every assignment saves.
        _appOptionsManager.NotificationsOptions.Load().RemindToUse = value;
        this.RaisePropertyChanged();
        _appOptionsManager.NotificationsOptions.Save();
      }
    }

    public bool OpenWindowOnStartUp
    {
      get => UIOptions.Instance.OpenWindowOnStartUp;
      set
      {
        // Saves and notifies only when the flag actually changes.
        if (UIOptions.Instance.OpenWindowOnStartUp != value)
        {
          UIOptions.Instance.OpenWindowOnStartUp = value;
          UIOptions.Instance.Save();
          this.RaisePropertyChanged();
        }
      }
    }

    public bool MinimizeWindow
    {
      get => _appOptionsManager.System.MinimizeWindow;
      set
      {
        _appOptionsManager.System.MinimizeWindow = value;
        this.RaisePropertyChanged();
        _appOptionsManager.Changed();
      }
    }

    public async Task SelectMicrophoneAsync()
    {
      // A null result means the dialog chose nothing, so the current microphone is kept.
      var microphone = await SelectMicrophoneDialogViewModel.
        TrySelectAsync(SelectedMicrophone, _microphonesViewModel, _appOptionsManager);
      if (microphone != null)
      {
        SelectedMicrophone = microphone;
      }
    }

    public async Task SelectSecondaryMicrophoneAsync()
    {
      var microphone = await SelectMicrophoneDialogViewModel.
        TrySelectAsync(SecondarySelectedMicrophone, _microphonesViewModel, _appOptionsManager);
      if (microphone != null)
      {
        SecondarySelectedMicrophone = microphone;
      }
    }

    public ObservableCollection<UILanguageViewModel> UILanguages { get; }
    public ThemeViewModel SelectedTheme
    {
      // Lazily cached from the stored theme. If no entry matches, null is returned and the lookup
      // runs again on the next read.
      get => _selectedTheme ?? (_selectedTheme = Themes.FirstOrDefault(x => x.Theme == UIOptions.Instance.AppTheme));
      set
      {
        this.RaiseAndSetIfChanged(ref _selectedTheme, value);
        // A null selection is treated as the System theme. SetTheme applies the change to the
        // running app, not just to the saved options.
        var theme = value?.Theme ?? AppTheme.System;
        if (UIOptions.Instance.AppTheme != theme)
        {
          UIOptions.Instance.AppTheme = theme;
          UIOptions.Instance.Save();
          SystemOptions.SetTheme(theme);
          this.RaisePropertyChanged();
        }
      }
    }

    public UILanguageViewModel SelectedUILanguage
    {
      // Lazily cached like SelectedTheme; an unknown stored culture leaves it null.
      get => _selectedUILanguage ?? (_selectedUILanguage = UILanguages.FirstOrDefault(x => x.CultureName == UIOptions.Instance.CultureName));
      set
      {
        this.RaiseAndSetIfChanged(ref _selectedUILanguage, value);
        var cultureName = value?.CultureName;
        // On a real change the culture is saved and applied to Resources, falling back to "en" for
        // a null selection. The main window is then closed and a new one opened on the Main tab,
        // and the tray is refreshed. This rebuilds the visible UI under the new culture.
        if (UIOptions.Instance.CultureName != cultureName)
        {
          UIOptions.Instance.CultureName = cultureName;
          UIOptions.Instance.Save();
          if (value != null)
          {
            Resources.Culture = new System.Globalization.CultureInfo(value.CultureName);
          }
          else
          {
            Resources.Culture = new System.Globalization.CultureInfo("en");
          }
          var window = AvaloniaUtils.GetMainWindowOrDefault();
          if (window is MainWindow mainWindow)
          {
            // A MainWindow is flagged with ForceClose before Close is called.
            mainWindow.ForceClose = true;
          }
          window?.Close();
          ViewModels.ApplicationViewModel.Show(ViewModels.MainWindowTabs.Main);
          App.RefreshTray();
        }
      }
    }

    public MicrophoneViewModel SelectedMicrophone
    {
      // Resolved on every read from the stored id and name, so it reflects the list loaded on
      // activation.
      get => _microphonesViewModel.GetOrDefault(_appOptionsManager.Recording.DeviceId, _appOptionsManager.Recording.DeviceName);
      set
      {
        // Clearing the selection stores empty id and name rather than null; so does the default
        // entry, whose name is only a localized label.
        _appOptionsManager.Recording.DeviceId = value?.Id ?? string.Empty;
        _appOptionsManager.Recording.DeviceName = value == MicrophoneViewModel.Default ? string.Empty : value?.Name ?? string.Empty;
        _appOptionsManager.Changed();
        this.RaisePropertyChanged();
      }
    }

    public int? DelayBeforeStop
    {
      get => _appOptionsManager.Recording.DelayBeforeStop;
      set
      {
        // Unlike DurationThreshold, a null value is ignored here rather than mapped to 1. An
        // unchanged value skips Changed and the notification.
        if (!value.HasValue)
          return;
        if (_appOptionsManager.Recording.DelayBeforeStop == value.Value)
          return;

        _appOptionsManager.Recording.DelayBeforeStop = value.Value;
        _appOptionsManager.Changed();
        this.RaisePropertyChanged();
      }
    }

    public int? RecordingTimeout
    {
      get => _appOptionsManager.Recording.RecordingTimeout;
      set
      {
        // Same null and no-change handling as DelayBeforeStop.
        if (!value.HasValue)
          return;
        if (_appOptionsManager.Recording.RecordingTimeout == value.Value)
          return;

        _appOptionsManager.Recording.RecordingTimeout = value.Value;
        _appOptionsManager.Changed();
        this.RaisePropertyChanged();
      }
    }

    public string RecordingsSaveDirectory
    {
      // A blank stored value displays the default directory, but the stored value stays blank
      // until the user types a path.
      get => !string.IsNullOrWhiteSpace(_appOptionsManager.Recording.SaveDirectory) ? _appOptionsManager.Recording.SaveDirectory : _pathes.DefaultRecordingsDir;
      set
      {
        // Trimmed before storing; null is stored as null, and the getter then falls back to the
        // default directory.
        _appOptionsManager.Recording.SaveDirectory = value?.Trim();
        _appOptionsManager.Changed();
        this.RaisePropertyChanged();
      }
    }

    public MicrophoneViewModel SecondarySelectedMicrophone
    {
      get => _microphonesViewModel.GetOrDefault(_appOptionsManager.Recording.SecondaryDeviceId, _appOptionsManager.Recording.SecondaryDeviceName);
      set
      {
        // Follows the same empty-string rules as the primary microphone, including blanking the
        // name for the default entry.
        _appOptionsManager.Recording.SecondaryDeviceId = value?.Id ?? string.Empty;
        _appOptionsManager.Recording.SecondaryDeviceName = value == MicrophoneViewModel.Default ? string.Empty : value?.Name ?? string.Empty;
        _appOptionsManager.Changed();
        this.RaisePropertyChanged();
      }
    }
  }
}
