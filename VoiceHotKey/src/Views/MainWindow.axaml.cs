using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using ReactiveUI;
using VoiceHotKey.Services;
using VoiceHotKey.Settings;
using VoiceHotKey.UI.Permissions;
using VoiceHotKey.Utils;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.Views
{
    internal partial class MainWindow : Window
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
      
        public MainWindow()
        {
            InitializeComponent();

            if (Global.PreJIT)
            {
                IsHitTestVisible = false;
                ShowInTaskbar = false;
                ShowActivated = false;
                ExtendClientAreaToDecorationsHint = true;
                ExtendClientAreaChromeHints = Avalonia.Platform.ExtendClientAreaChromeHints.NoChrome;
                ExtendClientAreaTitleBarHeightHint = -1;
                Opacity = 0;

                MaxWidth = double.PositiveInfinity;
                MinWidth = 0;
                MaxHeight = double.PositiveInfinity;
                WindowState = WindowState.FullScreen;
                Loaded += OnLoaded;
                if (Global.SoftwareRendering)
                {
                    TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
                }

                return;
            }

            
            Closing += OnClosing;
            Opened += OnOpened;
            Loaded += OnLoaded;
        }
        
        private async void OnOpened(object? sender, EventArgs e)
        {
            if (App.ServiceProvider is not null)
            {
                if (MainView.TabControl.SelectedIndex == (int)MainWindowTabs.Main)
                {
                    await Task.Delay(200);
                    MainView.AccountView.FocusEmail();
                }
            }
        }

        public bool ForceClose { get; set; }
        private void OnClosing(object? sender, WindowClosingEventArgs e)
        {
            if (DataContext is MainViewModel mainViewModel)
            {
                mainViewModel.PropertyChanged -= MainViewModelOnPropertyChanged;
            }
            LoadingViewProgressBar.IsIndeterminate = false;
            
            var serviceProvider = App.ServiceProvider;
            var forceMinimize = Global.ShouldForceMinimizeWindow();
            // Exit from the tray and the PreJIT warm-up end the app, so they always close.
            if ((ForceClose && !forceMinimize) || e.CloseReason == WindowCloseReason.ApplicationShutdown)
            {
                return;
            }
            if (serviceProvider is null)
            {
                return;
            }

            try
            {
                var appOptionsManager = serviceProvider.GetRequiredService<IAppOptionsManager>();
                if (!appOptionsManager.System.MinimizeWindow && !forceMinimize)
                {
                    return;
                }

                e.Cancel = true;
                WindowState = WindowState.Minimized;
                // The window stays open, so its title follows the view model again.
                if (DataContext is MainViewModel minimizedViewModel)
                {
                    minimizedViewModel.PropertyChanged += MainViewModelOnPropertyChanged;
                }
            }
            catch
            {
                //ignored
            }
        }
        
        
        private async void OnLoaded(object? sender, RoutedEventArgs e)
        {
            if (App.ServiceProvider is null)
            {
                App.ServiceProvider = await  Task.Run(()=>new VoiceHotKeyAppBuilder().Build());
            }

            // ApplicationViewModel.Show gives the window its scope and view model; only a window
            // opened another way makes its own here.
            if (DataContext is not MainViewModel mainVm)
            {
                var scope = await Task.Run(() => App.ServiceProvider.CreateScope());
                Closed += (_, _) => scope.Dispose();
                mainVm = await Task.Run(() => scope.ServiceProvider.GetRequiredService<MainViewModel>());
                DataContext = mainVm;
            }
            Title = mainVm.Title;
            mainVm.PropertyChanged += MainViewModelOnPropertyChanged;
            OKButton.Command = mainVm.CloseCommand;


            if (App.ServiceProvider is not null && !Global.PreJIT)
            {
                var appOptionsManager = App.ServiceProvider.GetRequiredService<IAppOptionsManager>();
#if APP_STORE
                if (appOptionsManager.System.RequestKeyboardPermissionInAppStore)
                {
                    var dialog = new KeyboardPermissionView
                    {  DataContext = mainVm.KeyboardPermissionViewModel, SizeToContent = SizeToContent.Manual };
                    mainVm.KeyboardPermissionDialogClosed += (_, granted) => dialog.Close(granted);
                    dialog.Closed += OnKeyboardPermissionDialogClosed;
                    await dialog.ShowDialog(this);
                    appOptionsManager.System.RequestKeyboardPermissionInAppStore = false;

                
                }
#endif
                var openCount = ++appOptionsManager.System.WindowOpenCount;
                appOptionsManager.Changed();
                // Asked once: any answer, here or on the Settings tab, sets RunOnStartUp.
                if (openCount >= 2 && appOptionsManager.System.RunOnStartUp is null)
                {
                    var dialog = new StartupPermissionView
                    {  DataContext = mainVm.StartupPermissionViewModel, SizeToContent = SizeToContent.Manual };
                    mainVm.StartupPermissionDialogClosed += (_, granted) => dialog.Close(granted);
                    dialog.Closed += OnStartupPermissionDialogClosed;
                    await dialog.ShowDialog(this);

                }
                await Global.Setup();
                var application = Application.Current;
                if (application != null)
                {
                    application.RequestedThemeVariant = UIOptions.Instance.AppTheme.ToThemeVariant();
                }
                
            }
           
            if (VoiceHotKeyAppBuilder.ApplicationViewModel is null)
            {
                VoiceHotKeyAppBuilder.ApplicationViewModel = await Task.Run(() => App.ServiceProvider.GetRequiredService<ApplicationViewModel>());
            }

            if (VoiceHotKeyAppBuilder.ApplicationViewModel != null)
            {
                VoiceHotKeyAppBuilder.ApplicationViewModel.InitializeConsole();
            }
            AppView.IsVisible = true;
            LoadingView.IsVisible = false;
            if (ENV.Windows_Store)
            {
                Global.Microphone.UpdateDevices();
                Global.Speaker.UpdateDevices();    
            }

            // The warm-up is done once the window and its view models are up.
            if (Global.PreJIT)
            {
                Global.PreJITReadyEvent.Set();
                AvaloniaUtils.TryShutdown();
            }
            
        }

        private void OnKeyboardPermissionDialogClosed(object? sender, EventArgs e)
        {
            if (DataContext is MainViewModel mainViewModel)
            {
                mainViewModel.SettingsViewModel.RaisePropertyChanged(nameof(mainViewModel.SettingsViewModel.AllowTrackingKeyboard));
            }
        }

        private void OnStartupPermissionDialogClosed(object? sender, EventArgs e)
        {
            if (DataContext is MainViewModel mainViewModel)
            {
                mainViewModel.SettingsTabViewModel.RaisePropertyChanged(nameof(mainViewModel.SettingsTabViewModel.RunOnStartUp));
            }
        }
      
        private void MainViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.Title))
            {
                Title = ((MainViewModel) sender!).Title;
            }
        }


        private void WindowBase_OnActivated(object? sender, EventArgs e)
        {

            Global.UpdateLastRemindTimestamp();
            if (Global.RefreshOnFocus)
            {
                Global.RefreshOnFocus = false;
                try
                {
                    var mainWindow = AvaloniaUtils.GetMainWindowOrDefault();
                    if (mainWindow is null)
                    {
                        var serviceProvider = App.ServiceProvider;
                        if (serviceProvider is not null)
                        {
                            var accountService = serviceProvider.GetRequiredService<IAccountService>();
                        
                            Task.Run(accountService.MeAsync).ContinueWith(task=>
                            {
                                if (task.Exception is not null)
                                {
                                    Logger.Error(task.Exception, "Failed to refresh user info");
                                }
                            });
                        }
                        return;
                    }

                    if (mainWindow.DataContext is MainViewModel mainViewModel)
                    {
                        mainViewModel.AccountViewModel.RefreshMeAsync().ContinueWith(t =>
                        {
                            if (t.Exception is not null)
                            {
                                Logger.Error(t.Exception, "Failed to refresh user info");
                            }
                        });
                    }
                
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Failed to refresh user info");
                }
            }
        }

        private TView? GetView<TView>(MainWindowTabs tab, int attempt = 0) where TView : class
        {
            if (attempt > 10)
            {
                return null;
            }

            if (MainView.TabControl.SelectedItem is TabItem tabItem)
            {
                if (tabItem.Content is TView view )
                {
                    return view;
                }
                if (tabItem.Content is Control control && control.FindDescendantOfType<TView>() is {} tView)
                {
                    return tView;
                }
            }

            MainView.TabControl.SelectedIndex = (int)tab;
            return GetView<TView>(tab, attempt + 1);

        }

        public void FocusFilesFinalTextBox()
        {
            if (GetView<VoiceHotKey.UI.Files.FilesView>(MainWindowTabs.Files) is not { } view)
            {
                return;
            }

            if (view.DataContext is VoiceHotKey.UI.Files.FilesViewModel vm)
            {
                vm.ClearErrorAndFile();
            }
            view.FinalTextBox.Focus(NavigationMethod.Unspecified);
        }
        
        public void FocusEmail()
        {
            if (GetView<VoiceHotKey.UI.Account.AccountView>(MainWindowTabs.Main) is not { } view)
            {
                return;
            }
            view.FocusEmail();
        }
    }
}
