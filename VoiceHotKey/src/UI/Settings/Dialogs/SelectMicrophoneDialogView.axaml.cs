/*
 * Window for choosing a microphone. Once activated, it handles the view model's CloseDialog
 * interaction by closing with the interaction's input as the dialog result. Releasing Enter, Space
 * or Escape asks the view model to cancel.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using VoiceHotKey.Extensions;

namespace VoiceHotKey.UI.Settings.Dialogs;

internal partial class SelectMicrophoneDialogView : ReactiveWindow<SelectMicrophoneDialogViewModel>
{
    public SelectMicrophoneDialogView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // Handing the registration to d disposes it on deactivation, so the handler doesn't
            // stay attached.
            d(ViewModel!.CloseDialog.RegisterHandler(CloseDialogAsync));
        });
    }
    
    private Task CloseDialogAsync(IInteractionContext<MicrophoneViewModel, bool> interaction)
    {
        // The output is set before Close so the interaction already has its result when the window
        // shuts.
        interaction.SetOutput(true);
        Close(interaction.Input);
        return Task.CompletedTask;
    }
    
    private void Root_OnKeyUp(object? sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter:
            case Key.Space:
            case Key.Escape:
                // Enter and Space cancel just as Escape does, so no key here confirms a choice.
                ViewModel!.CancelAsync().Forget();
                break;
        }
    }
}
