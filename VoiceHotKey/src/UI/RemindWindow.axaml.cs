/*
 * Shows a small reminder window, placed 30 pixels in from the bottom-right corner of the primary
 * screen's working area, with the hot key bound to the "Transcribe" action. The window closes
 * itself after CloseAfter elapses, or when it is tapped. Every close request first passes through
 * OnClosing, which cancels it and plays the "ClosingStyle" animation. A second close, posted once
 * that animation finishes, sets _allowClose so that the window really closes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using VoiceHotKey.Settings;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI;

public partial class RemindWindow : Window
{
    /// <summary>
    /// Read only when the window opens to set the timer interval, so a change made after opening
    /// does not affect the running timer.
    /// </summary>
    public TimeSpan CloseAfter { get; set; } = TimeSpan.FromSeconds(4);
    
    /// <summary>
    /// Set only after the outro animation completes, so the next OnClosing pass lets the close go
    /// through instead of cancelling it.
    /// </summary>
    private bool _allowClose;
    private DispatcherTimer? _dispatcherTimer;

    public RemindWindow()
    {
        InitializeComponent();
        if (Global.SoftwareRendering)
        {
            TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
        }

        Loaded += OnLoaded;
        Opened += HandleOpened;
        Closing += OnClosing;
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        var serviceProvider = App.ServiceProvider;
        if (serviceProvider == null)
            return;

        var appOptionsManager = serviceProvider.GetRequiredService<IAppOptionsManager>();
        var hotKeys = appOptionsManager.HotKeys.Load();
        // Takes the first non-empty hot key whose Action is "Transcribe"; if there is none,
        // HotKeyRun keeps the text it was given in markup.
        var hotKey = hotKeys.Items
            .Where(x => !x.IsEmpty() && x.Action == "Transcribe")
            .FirstOrDefault();
        
        if (hotKey != null)
        {
            HotKeyRun.Text = hotKey.ToString();
        }
    }
    
    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        if (_allowClose)
        {
            var mainWindow = AvaloniaUtils.GetMainWindowOrDefault();
            if (mainWindow != null)
            {
                mainWindow.PositionChanged -= MainWindowOnPositionChanged;
            }
            _dispatcherTimer?.Stop();
            return;
        }

        e.Cancel = true;
        var outroStyle = this.FindResource("ClosingStyle") as Avalonia.Styling.Style;
        
        if (outroStyle is not null)
        {
            var animation = outroStyle.Animations.FirstOrDefault() as Animation;
            if (animation is not null)
            {
                // The continuation may run off the UI thread, so Close is posted back to the
                // dispatcher rather than called directly.
                animation.RunAsync(this).ContinueWith(_ =>
                {
                    _allowClose = true;
                    Dispatcher.UIThread.Post(() => Close());
                });
            }
        }
    }

    private void HandleOpened(object? sender, EventArgs e)
    {
        SetPosition();

        _dispatcherTimer = new DispatcherTimer()
        {
            Interval = CloseAfter
        };

        _dispatcherTimer.Tick += OnTick;
        _dispatcherTimer.Start();
    }

    private void SetPosition()
    {
        var primaryScreen = Screens.Primary;
        if (primaryScreen == null)
            return;
        
        // For example, a working area whose right edge is at 1920 and a Width of 300 give x = 1920
        // - 300 - 30 = 1590.
        var rightX = primaryScreen.WorkingArea.Right - Width - 30;
        var bottomY = primaryScreen.WorkingArea.Bottom - Height - 30;

        Position = new PixelPoint((int)rightX, (int)bottomY);
    }
    
    private void MainWindowOnPositionChanged(object? sender, PixelPointEventArgs e)
    {
        SetPosition();
    }
    
    /// <summary>
    /// Each tick calls Close, which starts the outro; the timer is stopped only in the final,
    /// allowed close pass.
    /// </summary>
    private void OnTick(object? sender, EventArgs e)
    {
        try
        {
            Close();
        }
        catch
        {
            // ignore
        }
    }

    private void Window_OnTapped(object? sender, TappedEventArgs e)
    {
        try
        {
            Close();
        }
        catch
        {
            // ignore
        }
    }

    private void DontRemindButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Stores only today's UTC date and does not close the window itself.
        Global.DontRemindOnDate = DateTime.UtcNow.Date;
    }
}
