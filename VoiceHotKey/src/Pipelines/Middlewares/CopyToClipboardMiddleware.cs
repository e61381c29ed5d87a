/*
 * Fills TranscribedText and FinalText from the text selected in the active application, falling
 * back to the current clipboard text. Later middlewares then work on that text instead of a
 * recording. The clipboard is read before the platform is asked for the selection. When both are
 * empty or whitespace, the context is cancelled and a popup is shown, but next is still called.
 */
using System.Threading.Tasks;
using Avalonia.Input.Platform;
using NLog;
using VoiceHotKey.Lang;
using VoiceHotKey.Platforms;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Copies highlighted text into the context, if there is not highlighted text then copies clipboard text 
    /// </summary>
    internal class CopyToClipboardMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IPlatform _platform;
        private readonly NotificationService _notificationService;

        public CopyToClipboardMiddleware(IPlatform platform, NotificationService notificationService)
        {
            _platform = platform;
            _notificationService = notificationService;
        }

        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            if (context.IsCancelledOrError())
            {
                return await next(context);
            }

            string? originalClipboardText = null;
            var clipboard = GlobalDependencies.Clipboard;
            if (clipboard != null)
            {
                // Clipboard text is captured first. It stays null when
                // GlobalDependencies.Clipboard is null.
                originalClipboardText = await clipboard.GetTextAsync();
            }
            var selectedText = await _platform.GetSelectedTextAsync();
            // A non-blank selection always wins. For example, a selection of "" with clipboard
            // text "abc" yields "abc", while a selection of "x" yields "x" whatever the clipboard
            // holds.
            if (string.IsNullOrWhiteSpace(selectedText) && !string.IsNullOrWhiteSpace(originalClipboardText))
            {
                selectedText = originalClipboardText;
                Logger.Trace("GetSelectedText '{selectedText}' used original clipboard text", selectedText);
            }
            else
            {
                Logger.Trace("GetSelectedText '{selectedText}'", selectedText);
            }

            // With both sources blank, the status becomes Cancelled so downstream cancellation
            // checks skip their work. The blank text is still written to the context below.
            if (string.IsNullOrWhiteSpace(selectedText))
            {
                context.SetStatus(PipelineContextStatus.Cancelled);
                _notificationService.Popup(Resources.ClipboardEmptyAndNothingHighlighted);
            }
            
            context.TranscribedText = selectedText;
            context.FinalText = selectedText;
           
            return await next(context);
        }
    }
}
