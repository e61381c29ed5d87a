/*
 * Base for every action in the picker: by default Activate returns the text unchanged through the
 * callback and ResolveId returns an empty string, and subclasses override one or both.
 */
using ReactiveUI;

namespace VoiceHotKey.UI.ActionSelection
{
    internal class ActionViewModel : ReactiveObject
    {
        private bool _isVisible = true;

        public ActionViewModel()
        {
        }

        public ActionViewModel(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; set; } = "";

        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public virtual void Activate(
            string text,
            string textLang,
            Action<string> callback,
            Action<Exception> errorCallback)
        {
            callback(text);
        }

        public virtual string ResolveId() => string.Empty;

        /// <summary>
        /// Sentinel compared by reference in ActionSelectorViewModel.RefreshRows to drop
        /// definitions it cannot map.
        /// </summary>
        public static readonly ActionViewModel None = new ();

        public static readonly CancelActionViewModel CancelAction = new ();

        public static readonly ActionViewModel AsIsAction = new ();
    }
}
