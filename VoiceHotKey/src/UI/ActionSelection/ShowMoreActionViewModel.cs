/*
 * Reveals every hidden action in its row; the loop also shows this button, so it is hidden
 * afterwards, and the text passes through unchanged.
 */
namespace VoiceHotKey.UI.ActionSelection
{
    internal class ShowMoreActionViewModel : ActionViewModel
    {
        private readonly ActionRowViewModel _row;

        public ShowMoreActionViewModel(ActionRowViewModel row)
        {
            _row = row;
            DisplayName = "...";
        }

        public override void Activate(string text, string textLang, Action<string> callback, Action<Exception> errorCallback)
        {
            foreach (var item in _row.Items)
            {
                item.IsVisible = true;
            }
            IsVisible = false;
            callback.Invoke(text);
        }
    }
}
