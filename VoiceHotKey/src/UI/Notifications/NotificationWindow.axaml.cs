using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace VoiceHotKey.UI.Notifications;

/// <summary>
/// A small message window: OK only, Yes/No when confirm is true, or no buttons for a toast when
/// confirm is null.
/// </summary>
internal partial class NotificationWindow : Window
{
    public NotificationWindow()
    {
        InitializeComponent();
    }

    public NotificationWindow(string title, string message, string? messageClass, bool? confirm) : this()
    {
        Title = title;
        MessageTextBlock.Text = message;
        if (messageClass is not null)
        {
            MessageTextBlock.Classes.Add(messageClass);
        }

        ButtonsPanel.IsVisible = confirm is not null;
        NoButton.IsVisible = confirm == true;
        if (confirm == true)
        {
            YesButton.Content = Lang.Resources.Yes;
        }
    }

    public bool Confirmed { get; private set; }

    private void YesButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Confirmed = true;
        Close();
    }

    private void NoButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Window_OnKeyUp(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
    }

    private void Window_OnTapped(object? sender, TappedEventArgs e)
    {
        // Only the toast closes on a tap; the others wait for their buttons.
        if (!ButtonsPanel.IsVisible)
        {
            Close();
        }
    }
}
