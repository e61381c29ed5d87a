using Avalonia.Controls;

namespace VoiceHotKey.UI.AI;

/// <summary>
/// The custom prompts editor opened from the action selector (EditPromptsAction); its DataContext
/// is a scoped AITabViewModel.
/// </summary>
internal partial class EditPromptsWindow : Window
{
    public EditPromptsWindow()
    {
        InitializeComponent();
    }
}
