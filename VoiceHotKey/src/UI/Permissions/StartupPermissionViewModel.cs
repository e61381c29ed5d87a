/*
 * Records a one-time choice about launching at startup. The Grant and Decline commands each set
 * the run-on-startup option, ask the options manager to persist it, and raise Clicked with true or
 * false. A shared flag lets only the first command invocation take effect, and later invocations
 * of either command return without doing anything.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace VoiceHotKey.UI.Permissions;

/// <summary>
/// StartupPermission
/// </summary>
internal class StartupPermissionViewModel : ReactiveObject
{
    /// <summary>
    /// Nothing resets this flag, so one instance accepts a single answer for its whole lifetime.
    /// </summary>
    private bool _isHandled;

    private readonly IAppOptionsManager _appOptionsManager;

    /// <summary>
    /// StartupPermissionViewModel
    /// </summary>
    public StartupPermissionViewModel(IAppOptionsManager appOptionsManager)
    {
        _appOptionsManager = appOptionsManager;

        GrantCommand = ReactiveCommand.Create(() =>
        {
            // The flag is checked and set before any side effect, so repeated clicks or a click on
            // the other button cannot save again or raise Clicked a second time.
            if (_isHandled)
                return;
            _isHandled = true;
            
            // Enable run on startup
            appOptionsManager.System.RunOnStartUp = true;
            
            // Save
            appOptionsManager.Changed();
            
            // Trigger
            Clicked?.Invoke(this, true);
        });

        DeclineCommand = ReactiveCommand.Create(() =>
        {
            if (_isHandled)
                return;
            _isHandled = true;
            
            // Disable run on startup
            appOptionsManager.System.RunOnStartUp = false;
            
            // Save
            appOptionsManager.Changed();
            
            // Trigger
            Clicked?.Invoke(this, false);
        });
    }
    /// <summary>
    /// Grant
    /// </summary>
    public ReactiveCommand<Unit, Unit> GrantCommand { get; }
    /// <summary>
    /// Decline
    /// </summary>
    public ReactiveCommand<Unit, Unit> DeclineCommand { get; }

    /// <summary>
    /// Clicked
    /// </summary>
    public event EventHandler<bool> Clicked;
}
