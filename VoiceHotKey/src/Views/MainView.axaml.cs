using Avalonia.ReactiveUI;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.Views;

internal partial class MainView : ReactiveUserControl<MainViewModel>
{
    public MainView()
    {
        InitializeComponent();
    }
}
