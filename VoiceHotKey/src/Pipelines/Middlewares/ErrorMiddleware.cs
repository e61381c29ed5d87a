/*
 * Catches errors from the rest of the pipeline, whether thrown or returned in the result's Error,
 * records them on the context and tells the user. HandleError walks the exception and its inner
 * exceptions. A user cancel shows nothing, and an upgrade-plan or license error gets its own
 * dialog. Any other error becomes an error notification, with the recording file path added when
 * one is set. After a thrown exception the original context is returned.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Exceptions;
using VoiceHotKey.Lang;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Handler of errors occurred
    /// </summary>
    internal class ErrorMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
       
        private readonly NotificationService _notificationService;
        
        public ErrorMiddleware(NotificationService notificationService)
        {
            _notificationService = notificationService; 
        }

        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            try
            {
                var nextResult = await next(context);
                // Errors stored on the result rather than thrown are handled here in the same way.
                if (nextResult.Error != null)
                {
                    HandleError(context, nextResult.Error);
                }
                return nextResult;
            }
            catch (Exception e)
            {
                HandleError(context, e);
            }

            return context;
        }
        
        private void HandleError(PipelineContext context, Exception e)
        {
            Logger.Error(e, "Error in pipeline");
            context.SetError(e);
            // The walk runs from the outermost to the innermost exception, and the first of the
            // three known types found decides the outcome. For example, an UpgradePlanApiException
            // wrapped inside another exception still opens the upgrade dialog.
            for (Exception? cur = e; cur != null; cur = cur.InnerException)
            {
                if (cur is UserCancelException)
                {
                    // noop
                    return;
                }

                if (cur is UpgradePlanApiException upgradeEx)
                {
                    _notificationService.ShowUpgradePlanDialog(upgradeEx);
                    return;
                }

                if (cur is LicenseApiException licenseEx)
                {
                    _notificationService.ShowLicenseError(licenseEx);
                    return;
                }
            }
            // The text uses the outermost exception's message, not the inner one matched in the
            // loop.
            if (!string.IsNullOrWhiteSpace(context.RecordingFilePath))
            {
                _notificationService.Error($"{e.Message}\n\n{Resources.File}:\n{context.RecordingFilePath}.");
            }
            else
            {
                _notificationService.Error(e.Message ?? "");
            }

            
            // Reached only on the generic error path; the early returns in the loop skip it.
            _notificationService.ClearLicenseError();
        }
    }
}
