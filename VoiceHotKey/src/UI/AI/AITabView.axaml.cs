using Avalonia.ReactiveUI;

namespace VoiceHotKey.UI.AI;

/// <summary>
/// The AI tab: custom prompts, translate languages and where the action selector opens.
/// </summary>
internal partial class AITabView : ReactiveUserControl<AITabViewModel>
{
    public AITabView()
    {
        InitializeComponent();
    }
}
