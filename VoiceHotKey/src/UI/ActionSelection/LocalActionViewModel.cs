/*
 * Runs a case conversion on the text locally, answering through the callback before Activate
 * returns. Upper- and lowercasing use the invariant culture, so results do not depend on the
 * user's locale.
 */
using ReactiveUI;
using VoiceHotKey.UI.ActionSelection.Definitions;

namespace VoiceHotKey.UI.ActionSelection
{
    internal class LocalActionViewModel : ActionViewModel
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly LocalActionDefinition _definition;

        public LocalActionViewModel(LocalActionDefinition definition)
        {
            _definition = definition;

            DisplayName = definition.Name;
        }

        /// <summary>
        /// The id comes from the definition, so the selector stores it as the last prompt just as
        /// it does for AI actions.
        /// </summary>
        public override string ResolveId() => _definition.ResolveId();

        public override void Activate(string text, string textLang, Action<string> callback, Action<Exception> errorCallback)
        {
            Logger.Trace("local request {type} name {name} Text {text}", _definition.Id, _definition.Name, text);
            switch (_definition.Id)
            {
                case LocalActionType.Uppercase:
                    callback.Invoke(text.ToUpperInvariant());
                    break;
                case LocalActionType.Lowercase:
                    callback.Invoke(text.ToLowerInvariant());
                    break;
                default:
                    // Any other type throws out of Activate itself rather than going through
                    // errorCallback.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
