/*
 * Copies text out of the history view when the user releases the pointer over a selectable text
 * block, then shows a pop-up telling them it was copied. The handler resolves the notification
 * service from the app's service provider, uses the shared clipboard, and logs any exception
 * instead of letting it escape.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Microsoft.Extensions.DependencyInjection;

namespace VoiceHotKey.UI.History
{
    using Avalonia.ReactiveUI;
    using System.Diagnostics.CodeAnalysis;

    internal partial class HistoryView : ReactiveUserControl<HistoryViewModel>
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public HistoryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wired from the XAML to both the transcribed and final text blocks of every record.
        /// </summary>
        [RequiresUnreferencedCode("Calls DynamicBehavior.")]
        private void InputElement_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            try
            {
                // Other senders are ignored.
                if (sender is SelectableTextBlock tb)
                {
                    if (string.IsNullOrEmpty(tb.Text))
                    {
                        return;
                    }

                    var serviceProvider = App.ServiceProvider;
                    // With no service provider the handler returns early, so nothing is copied.
                    if (serviceProvider == null)
                    {
                        return;
                    }

                    // A selection takes priority; with no selection, such as after a plain click,
                    // the whole block's text is copied instead.
                    if (!string.IsNullOrEmpty(tb.SelectedText))
                    {
                        GlobalDependencies.Clipboard?.SetTextAsync(tb.SelectedText);
                        serviceProvider.GetRequiredService<NotificationService>()
                            .Popup(Lang.Resources.CopiedToClipboard);
                    }
                    else
                    {
                        GlobalDependencies.Clipboard?.SetTextAsync(tb.Text);
                        serviceProvider.GetRequiredService<NotificationService>()
                            .Popup(Lang.Resources.CopiedToClipboard);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging without rethrowing keeps a failed copy or notification from escaping the
                // event handler.
                Logger.Error(ex, "Error copying to clipboard");
            }
        }
    }
}
