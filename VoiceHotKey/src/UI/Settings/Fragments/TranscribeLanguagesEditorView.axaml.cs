/*
 * Avalonia user control code-behind whose constructor does nothing beyond loading its
 * XAML-declared layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DynamicData;
using DynamicData.Binding;
using VoiceHotKey.Settings;
using VoiceHotKey.Services;

namespace VoiceHotKey.UI.Settings.Fragments;

public partial class TranscribeLanguagesEditorView : UserControl
{
    public TranscribeLanguagesEditorView()
    {
        // Builds the controls declared in XAML, so they exist before anything uses them.
        InitializeComponent();
    }
}
