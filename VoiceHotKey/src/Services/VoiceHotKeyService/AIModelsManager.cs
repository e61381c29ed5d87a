using System.Linq;
using NLog;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Services.VoiceHotKeyService
{
    /// <summary>
    /// The AI models from /ai/models and the licences that allow them, kept in memory and
    /// refreshed at most every five minutes.
    /// </summary>
    internal class AIModelsManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly VoiceHotKeyBackendClient _client;
        private readonly IAppOptionsManager _appOptionsManager;
        private DateTime _lastRefreshedAt = DateTime.MinValue;
        private AIModelsResponse _models = new(Array.Empty<AIModelDto>(), Array.Empty<AILicenseDto>());
        private Task _refreshingTask = Task.CompletedTask;

        public AIModelsManager(VoiceHotKeyBackendClient client, IAppOptionsManager appOptionsManager)
        {
            _client = client;
            _appOptionsManager = appOptionsManager;
        }

        public void SetupAutoRefresh()
        {
            InvalidateModels();
        }

        /// <summary>
        /// Starts a refresh in the background unless one ran in the last five minutes.
        /// </summary>
        public void InvalidateModels()
        {
            if (DateTime.UtcNow - _lastRefreshedAt < TimeSpan.FromMinutes(5) || !_refreshingTask.IsCompleted)
                return;

            _refreshingTask = Task.Run(RefreshInternalAsync);
        }

        private async Task RefreshInternalAsync()
        {
            try
            {
                var response = await _client.GetAIModelsFastAsync(CancellationToken.None);
                _models = response with
                {
                    Items = response.Items ?? Array.Empty<AIModelDto>(),
                    Licenses = response.Licenses ?? Array.Empty<AILicenseDto>()
                };
                _lastRefreshedAt = DateTime.UtcNow;
                Logger.Trace("AI models refreshed count = {count}", _models.Items.Length);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "AI models refresh error");
            }
        }

        public IEnumerable<AIModelDto> OptionModels()
        {
            return _models.Items;
        }

        /// <summary>
        /// True when the stored licence is one of those the model lists; without a licence no model
        /// is allowed.
        /// </summary>
        public bool IsValidModel(AIModelDto model)
        {
            var license = _appOptionsManager.AccountOptions.Load().License;
            if (license == null)
                return false;

            return model.Licenses.Contains(license.Type) || model.Licenses.Contains(license.Name);
        }

        /// <summary>
        /// Stores the model on the prompt with the same Id.
        /// </summary>
        public void SetModel(AIItemDto item, AIModelDto model)
        {
            var options = _appOptionsManager.AI.Load();
            var index = Array.FindIndex(options.Items, x => x.Id == item.Id);
            if (index < 0)
                return;

            options.Items[index] = options.Items[index] with { Model = model.Model };
            _appOptionsManager.AI.Changed();
        }
    }
}
