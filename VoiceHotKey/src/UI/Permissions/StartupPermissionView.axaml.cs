/*
 * Code-behind for the startup permission window: Enter, Space, Escape and closing the window each
 * run the command bound to YesButton, if one is set.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;

namespace VoiceHotKey.UI.Permissions;

internal partial class StartupPermissionView : ReactiveWindow<StartupPermissionViewModel>
{
    public StartupPermissionView()
    {
        InitializeComponent();
    }

    private void Window_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Escape is handled the same as Enter here, not as a cancel.
        if (e.Key is Key.Enter or Key.Space or Key.Escape)
            YesButton.Command?.Execute(null);
    }

    private void Window_OnClosing(object sender, WindowClosingEventArgs e)
    {
        YesButton.Command?.Execute(null);
    }
}
