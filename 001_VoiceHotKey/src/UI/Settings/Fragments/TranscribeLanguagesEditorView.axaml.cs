using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DynamicData;
using DynamicData.Binding;
using VoiceHotKey.Settings;
using VoiceHotKey.Services;

namespace VoiceHotKey.UI.Settings.Fragments;

public class TranscribeLanguagesEditorView : UserControl
{
    public TranscribeLanguagesEditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the markup, leaving the control without content.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
