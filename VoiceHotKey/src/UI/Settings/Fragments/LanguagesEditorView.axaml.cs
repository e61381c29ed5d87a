/*
 * Code-behind for the languages editor control; it only loads its markup.
 */
using Avalonia.ReactiveUI;
using ReactiveUI;

namespace VoiceHotKey.UI.Settings.Fragments;

internal partial class LanguagesEditorView : ReactiveUserControl<LanguagesEditorViewModel>
{
    public LanguagesEditorView()
    {
        InitializeComponent();
    }
}
