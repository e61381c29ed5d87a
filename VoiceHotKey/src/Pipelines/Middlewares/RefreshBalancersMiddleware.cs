/*
 * Starts a background refresh through BalancersManager and continues at once, without waiting for
 * or checking the refresh. It runs for every context, including cancelled or failed ones.
 */
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Refreshes balancers through API
    /// </summary>
    internal class RefreshBalancersMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly BalancersManager _balancersManager;
        public RefreshBalancersMiddleware(BalancersManager balancersManager)
        {
            _balancersManager = balancersManager;
        }
        public Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            Logger.Info("Refreshing balancers in background");
            _balancersManager.RefreshBalancersInBackground();
            return next(context);
        }
    }
}
