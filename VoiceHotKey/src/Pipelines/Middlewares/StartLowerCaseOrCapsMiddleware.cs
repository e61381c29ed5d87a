/*
 * Changes FinalText according to the activation actions. TranscribeLowerCase lowers the first
 * character and adds a leading space; otherwise Caps uppercases the whole text. When both are
 * present, lower case wins because it is checked first. Cancelled or failed contexts, a missing
 * activation context and empty text pass through unchanged.
 */
using System.Linq;
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Lower case -> OrCaps (lowercase first letter OR uppercase all letters)
    /// </summary>
    internal class StartLowerCaseOrCapsMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            if (context.IsCancelledOrError() || context.ActivationContext == null) 
            {
                return next(context);
            }

            var text = context.FinalText;
            if (string.IsNullOrEmpty(text))
            {
                return next(context);
            }
            // Any activation in the list counts, not just the last one. For example, "Hello world"
            // becomes " hello world".
            if (context.ActivationContext.Activations.Any(x => x.Action == nameof(HotKeyRecord.Actions.TranscribeLowerCase)))
            {
                // Text of one character, such as "A", is left as is.
                if (text.Length < 2)
                {
                    return next(context);
                }
                context.FinalText = " " + char.ToLowerInvariant(text[0]) + text.Substring(1);
                Logger.Info("to lower case from '{text}' to '{result}'", text, context.FinalText);
                return next(context);
            }

            if (context.ActivationContext.Activations.Any(x => x.Action == nameof(HotKeyRecord.Actions.Caps)))
            {
                // Uses invariant culture rules, so the result doesn't depend on the user's locale.
                context.FinalText = text.ToUpperInvariant();
                Logger.Info("to caps from '{text}' to '{result}'", text, context.FinalText);
                return next(context);
            }

            return next(context);
        }
    }
}
