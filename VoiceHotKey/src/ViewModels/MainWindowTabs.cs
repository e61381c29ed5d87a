namespace VoiceHotKey.ViewModels;

/// <summary>
/// The main window's tabs, in the order of the TabItems in MainView.axaml.
/// </summary>
public enum MainWindowTabs
{
    Main = 0,
    Settings = 1,
    Files = 2,
    Substitutions = 3,
    AI = 4,
    History = 5,
    About = 6
}
