/*
 * Avalonia account control whose FocusEmail moves keyboard focus to the email box, selecting any
 * existing text so that typing replaces it.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;

namespace VoiceHotKey.UI.Account;

internal partial class AccountView : ReactiveUserControl<AccountViewModel> {
    public AccountView() {
        InitializeComponent();
    }

    public void FocusEmail() {
        // Does nothing while the registration section is hidden.
        if (!RegisterContainer.IsVisible) {
            return;
        }

        if (!string.IsNullOrEmpty(EmailTextBox.Text)) {
            //Set entire text as selected in EmailTextBox
            EmailTextBox.SelectionStart = 0;
            EmailTextBox.SelectionEnd = EmailTextBox.Text.Length;
        }

        EmailTextBox.Focus();
    }
}
