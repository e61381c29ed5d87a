using Avalonia.Controls;

namespace VoiceHotKey.UI.About;

/// <summary>
/// The About tab: version, update check, website and problem report.
/// </summary>
internal partial class AboutView : UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }
}
