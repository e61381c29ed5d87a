/*
 * Runs on the UI thread before the rest of the chain. It decides whether the VoiceHotKey main
 * window should receive the text, and if so makes sure a text box in it has focus. With
 * UseInitialWindow on, it asks the platform to activate the window captured earlier in
 * PlatformWindow. Otherwise it checks whether the main window is active and the platform's
 * foreground window is a VoiceHotKey one. Contexts with no captured window, or that are cancelled
 * or failed, pass straight through.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using NLog;
using VoiceHotKey.Platforms;
using VoiceHotKey.Utils;
using VoiceHotKey.Views;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    ///     Try to return focus to the window that was active when user pressed activation
    /// </summary>
    internal class ActivateWindowMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IAppOptionsManager _appOptionsManager;
        private readonly IPlatform _platform;

        public ActivateWindowMiddleware(IAppOptionsManager appOptionsManager, IPlatform platform)
        {
            _appOptionsManager = appOptionsManager;
            _platform = platform;
        }

        public Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            if (context.PlatformWindow == null)
            {
                return next(context);
            }

            if (context.IsCancelledOrError())
            {
                return next(context);
            }

            // Invoke is synchronous, so focus changes are finished before next is called.
            Dispatcher.UIThread.Invoke(() =>
            {
                var activateOriginalWindow = false;

                if (_appOptionsManager.Activation.UseInitialWindow)
                {
                    Logger.Trace("activating original window");
                    // The flag is set only when the platform reports that activation succeeded. A
                    // failed activation leaves focus untouched.
                    if (_platform.ActivateWindow(context.PlatformWindow))
                    {
                        activateOriginalWindow = true;
                    }
                }
                else
                {
                    // A missing main window counts as inactive through the ?? false fallback, as
                    // does a missing foreground window below.
                    if (AvaloniaUtils.GetMainWindowOrDefault()?.IsActive ?? false)
                    {
                        if (_platform.GetActiveWindowOrDefault()?.IsVoiceHotKey ?? false)
                        {
                            activateOriginalWindow = true;
                        }
                    }
                }

                if (activateOriginalWindow)
                {
                    Logger.Trace("VoiceHotKey window will be used to paste");

                    // Ensure that either output or input textbox has focus so user can paste/input text right away
                    if (AvaloniaUtils.GetMainWindowOrDefault() is MainWindow mw)
                    {
                        var focusedElement = mw.FocusManager?.GetFocusedElement();
                        // Focus moves only when nothing is focused or the focused element is not a
                        // TextBox, so a text box the user is already in keeps its focus.
                        if (focusedElement == null || focusedElement is not TextBox)
                        {
                            mw.FocusFilesFinalTextBox();
                        }
                    }
                }
            });

            return next(context);
        }
    }
}
