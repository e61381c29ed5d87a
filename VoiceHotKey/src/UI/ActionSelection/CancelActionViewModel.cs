/*
 * Ignores the text and always answers with an empty string, so choosing it clears the selector's
 * text.
 */
namespace VoiceHotKey.UI.ActionSelection
{
    internal class CancelActionViewModel : ActionViewModel
    {
        public CancelActionViewModel()
        {
            DisplayName = "Cancel";
        }

        public override void Activate(string text, string textLang, Action<string> callback, Action<Exception> errorCallback)
        {
            callback.Invoke(string.Empty);
        }
    }
}
