/*
 * View model for the keyboard-tracking permission prompt. Granting or declining writes the choice
 * to the activation options, saves the app options, hooks or unhooks the global keyboard hook, and
 * then raises Clicked with true or false.
 */
using ReactiveUI;
using System;
using System.Reactive;
using VoiceHotKey.Platforms.Keyboard;

namespace VoiceHotKey.UI.Permissions;

internal class KeyboardPermissionViewModel : ReactiveObject
{
    /// <summary>
    /// Set by whichever command runs first. Any later call of either command returns at once, so
    /// the choice is saved and Clicked is raised only once.
    /// </summary>
    private bool _isHandled;

    public KeyboardPermissionViewModel(IAppOptionsManager appOptionsManager, IGlobalKeyboardHook globalKeyboardHook)
    {
        GrantCommand = ReactiveCommand.Create(() =>
        {
            if (_isHandled) return;
            _isHandled = true;

            appOptionsManager.Activation.AllowTrackingKeyboard = true;
            appOptionsManager.AppOptions.Save();

            globalKeyboardHook.Hook();
            Clicked?.Invoke(this, true);
        });

        DeclineCommand = ReactiveCommand.Create(() =>
        {
            if (_isHandled) return;
            _isHandled = true;

            appOptionsManager.Activation.AllowTrackingKeyboard = false;
            appOptionsManager.AppOptions.Save();

            globalKeyboardHook.UnHook();
            Clicked?.Invoke(this, false);
        });
    }

    public ReactiveCommand<Unit, Unit> GrantCommand { get; }

    public ReactiveCommand<Unit, Unit> DeclineCommand { get; }

    public event EventHandler<bool> Clicked;
}
