/*
 * Opens the translation-language editor with an AITabViewModel from its own dependency-injection
 * scope. The callback gets the original text only once the window closes, with the scope disposed
 * just before, after which the selector rebuilds every row. It answers at once when there is no
 * service provider, and it shows the window as a dialog of the top window when there is one,
 * otherwise on its own.
 */
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.UI.ActionSelection;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.ActionSelection
{
    internal class EditTranslateLanguagesAction : ActionViewModel
    {
        public EditTranslateLanguagesAction() : base(EmojiUtils.GetEmoji("Pencil"))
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
            var window = new AI.EditTranslateLanguagesWindow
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
