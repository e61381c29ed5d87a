using System.Collections.Generic;

namespace VoiceHotKey.ViewModels;

/// <summary>
/// A tab view model that supplies the buttons of the main window's bottom bar.
/// </summary>
internal interface IHaveActions
{
    IEnumerable<ActionButtonViewModel> GetActions();
}
