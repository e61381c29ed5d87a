/*
 * Opens the prompt editor in a fresh dependency-injection scope and answers with the unchanged
 * text only after the window closes, which keeps the selector busy until then. Closing disposes
 * the scope before the callback, after which the selector refreshes its custom items. Without a
 * service provider it answers at once, and without a top window the editor opens non-modal.
 */
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.UI.ActionSelection;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.ActionSelection
{
    internal class EditPromptsAction : ActionViewModel
    {
        public EditPromptsAction() : base(EmojiUtils.GetEmoji("Pencil"))
        {
        }

        public override void Activate(string text, string textLang, Action<string> callback, Action<Exception> errorCallback)
        {
            var serviceProvider = App.ServiceProvider;
            if (serviceProvider == null)
            {
                callback.Invoke(text);
                return;
            }

            var scope = serviceProvider.CreateScope();
            var model = scope.ServiceProvider.GetRequiredService<AI.AITabViewModel>();
            var window = new AI.EditPromptsWindow
            {
                DataContext = model
            };

            window.Closed += (sender, args) =>
            {
                scope.Dispose();
                callback.Invoke(text);
            };

            var parent = AvaloniaUtils.GetTopWindowOrDefault();
            if (parent != null)
            {
                window.ShowDialog(parent);
                return;
            }
            window.Show();
        }
    }
}
