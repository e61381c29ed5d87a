/*
 * Code-behind for the keyboard permission window: pressing Enter, Space or Escape, or closing the
 * window, runs the command bound to YesButton, if one is set.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;

namespace VoiceHotKey.UI.Permissions;

internal partial class KeyboardPermissionView : ReactiveWindow<KeyboardPermissionViewModel>
{
    public KeyboardPermissionView()
    {
        InitializeComponent();
    }

    private void Window_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.Enter or Key.Space or Key.Escape)
            YesButton.Command?.Execute(null);
    }

    /// <summary>
    /// Closing also runs that command, so dismissing the window still counts as an answer.
    /// </summary>
    private void Window_OnClosing(object sender, WindowClosingEventArgs e)
    {
        YesButton.Command?.Execute(null);
    }
}
