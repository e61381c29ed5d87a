using Avalonia.Controls;

namespace VoiceHotKey.UI.AI;

/// <summary>
/// The translate languages editor opened from the action selector (EditTranslateLanguagesAction);
/// its DataContext is a scoped AITabViewModel.
/// </summary>
internal partial class EditTranslateLanguagesWindow : Window
{
    public EditTranslateLanguagesWindow()
    {
        InitializeComponent();
    }
}
