/*
 * Static helpers that use the classic desktop lifetime to read or replace the main window, ask for
 * shutdown, pick the last window in the window list and compute a window's corners. Each lifetime
 * helper does nothing, or returns null, when no classic desktop lifetime is present.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace VoiceHotKey.Utils;

static class AvaloniaUtils
{
    public static void SetMainWindow(Window? window)
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime classic)
        {
            return;
        }

        classic.MainWindow = window;
    }

    public static Window? GetMainWindowOrDefault()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime classic)
        {
            return null;
        }

        return classic.MainWindow;
    }

    public static void TryShutdown()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime classic)
        {
            return;
        }

        classic.TryShutdown(0);
    }

    public static Window? GetTopWindowOrDefault()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime classic)
        {
            return null;
        }

        // Returns the last entry of the lifetime's window list, or null when no windows are open.
        return classic.Windows.LastOrDefault();
    }

    public static Point GetPositionBottomRight(Window window)
    {
        var topLeft = GetPositionTopLeft(window);

        // Position is a pixel point, but Width and Height are in scaled units, so the size is
        // multiplied by RenderScaling: a window at X 100 that is 400 wide with scaling 1.5 gives
        // 100 + 600 = 700.
        return new Point(topLeft.X + window.Width * window.RenderScaling, topLeft.Y + window.Height * window.RenderScaling);
    }

    public static Point GetPositionTopLeft(Window window)
    {
        return new Point(window.Position.X, window.Position.Y);
    }
}
