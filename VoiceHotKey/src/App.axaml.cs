using System;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Threading;
using NLog;
using VoiceHotKey.Core;
using VoiceHotKey.Settings;
using VoiceHotKey.Utils;
using VoiceHotKey.ViewModels;
using VoiceHotKey.Views;

namespace VoiceHotKey;

/// <summary>
/// Starts the program: one instance, the services, the hotkeys, the tray icon and, when the
/// options say so, the main window. The app lives on in the tray when its windows close.
/// </summary>
public partial class App : Application
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Built once at start and shared by every window.
    /// </summary>
    public static IServiceProvider? ServiceProvider { get; set; }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (!Global.PreJIT && !StartSingleInstance())
            {
                // The main loop has to run before the lifetime can shut down.
                Dispatcher.UIThread.Post(() => desktop.Shutdown());
            }
            else
            {
                desktop.Exit += (_, _) => IPC.StopServer();
                StartAsync().ContinueWith(t => Logger.Error(t.Exception, "failed to start"),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Returns false when another instance already runs; that one was asked to show its window.
    /// Otherwise this instance starts listening for such requests.
    /// </summary>
    internal static bool StartSingleInstance()
    {
        if (IPC.SendCommand(IPC.ShowUICommand))
        {
            return false;
        }

        IPC.StartServer();
        return true;
    }

    internal async Task StartAsync()
    {
        if (UIOptions.Instance.CultureName is { } cultureName)
        {
            Lang.Resources.Culture = new CultureInfo(cultureName);
        }

        RequestedThemeVariant = UIOptions.Instance.AppTheme.ToThemeVariant();

        ServiceProvider ??= await Task.Run(() => new VoiceHotKeyAppBuilder().Build());

        if (Global.PreJIT)
        {
            // The hidden window warms the views up, then sets PreJITReadyEvent and shuts down.
            new MainWindow().Show();
            return;
        }

        // Build made the activation monitor and ApplicationViewModel: hotkeys work with or without a
        // window from here on.
        RefreshTray();

        if (UIOptions.Instance.OpenWindowOnStartUp)
        {
            ApplicationViewModel.Show(MainWindowTabs.Main);
        }
    }

    /// <summary>
    /// Builds the tray icon again, so its menu follows the current UI language.
    /// </summary>
    public static void RefreshTray()
    {
        if (Current is not App app || VoiceHotKeyAppBuilder.ApplicationViewModel is not { } viewModel)
        {
            return;
        }

        var trayIcon = new TrayIcon
        {
            Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://VoiceHotKey/Assets/logo.ico"))),
            ToolTipText = viewModel.ToolTipText,
            Command = viewModel.SettingsCommand,
            Menu = new NativeMenu
            {
                new NativeMenuItem(Lang.Resources.Settings) { Command = viewModel.SettingsCommand },
                new NativeMenuItem(Lang.Resources.History) { Command = viewModel.HistoryCommand },
                new NativeMenuItemSeparator(),
                new NativeMenuItem(Lang.Resources.Exit) { Command = viewModel.ExitCommand }
            }
        };
        TrayIcon.SetIcons(app, [trayIcon]);
    }
}
