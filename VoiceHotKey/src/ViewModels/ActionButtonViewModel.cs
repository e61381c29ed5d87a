/*
 * Pairs a button label with a command; the Action overload wraps the delegate in a ReactiveCommand
 * and passes it to the ICommand constructor.
 */
using System;
using System.Windows.Input;
using ReactiveUI;

namespace VoiceHotKey.ViewModels;

internal sealed class ActionButtonViewModel : ReactiveObject
{
    public ActionButtonViewModel(string displayName, Action action) : this(displayName, ReactiveCommand.Create(action))
    {
    }

    public ActionButtonViewModel(string displayName, ICommand command)
    {
        DisplayName = displayName;
        ActionCommand = command;
    }

    public string DisplayName { get; }

    public ICommand ActionCommand { get; }
}
