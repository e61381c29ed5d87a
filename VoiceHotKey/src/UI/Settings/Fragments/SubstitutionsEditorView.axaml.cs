using Avalonia.ReactiveUI;

namespace VoiceHotKey.UI.Settings.Fragments;

/// <summary>
/// The Substitutions tab. A ReactiveUserControl, so the view model's WhenActivated reloads the
/// rows each time the tab is shown.
/// </summary>
internal partial class SubstitutionsEditorView : ReactiveUserControl<SubstitutionsEditorViewModel>
{
    public SubstitutionsEditorView()
    {
        InitializeComponent();
    }
}
