/*
 * Keeps an ordered list of transcription balancers, each with a blacklist timestamp, and hands out
 * the first usable one. SetupAutoRefresh seeds the list from the balancers file and, when an
 * account is stored, starts a background RefreshAsync. RefreshAsync and
 * FastForceRefreshBalancersAsync share one in-flight RefreshInternalAsync task. A refresh fetches
 * the list, saves a non-empty result to the balancers file, carries blacklist marks over by Uuid,
 * and pings blacklisted entries only until it reaches one that is not blacklisted. Callers read
 * the list through GetOrDefault and HasBalancers and report failures with MoveToBlackList.
 */
using System.Linq;
using NLog;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Services.VoiceHotKeyService
{
    /// <summary>
    /// The transcription balancers from /balancers, cached in the balancers' options. A balancer
    /// that failed stays blacklisted until a ping during a refresh answers again.
    /// </summary>
    internal class BalancersManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly VoiceHotKeyBackendClient _client;
        private readonly IAppOptionsManager _appOptionsManager;
        /// <summary>
        /// Starts at MinValue so the first refresh is never skipped by the five-minute threshold;
        /// it moves only when the backend returns a non-empty list.
        /// </summary>
        private DateTime _lastRefreshedAt = DateTime.MinValue;
        /// <summary>
        /// Each refresh replaces this whole array; only the blacklist timestamps of its entries
        /// change in place.
        /// </summary>
        private BalancerInfo[] _balancers = Array.Empty<BalancerInfo>();

        /// <summary>
        /// The one refresh in flight; a new one starts only after this completes, so overlapping
        /// callers get the same task.
        /// </summary>
        private Task _refreshingTask = Task.CompletedTask;

        public BalancersManager(VoiceHotKeyBackendClient client, IAppOptionsManager appOptionsManager)
        {
            _client = client;
            _appOptionsManager = appOptionsManager;
        }

        /// <summary>
        /// Loads the cached list first; the background refresh starts only when a token and user
        /// are stored, as for the AI servers.
        /// </summary>
        public void SetupAutoRefresh()
        {
            try
            {
                // The cached list is read first, so GetOrDefault can answer before any network
                // call finishes.
                var options = _appOptionsManager.Balancers.Load();

                if (options.Items.Any())
                {
                    _balancers = options.Items.Select(x => new BalancerInfo(x)).ToArray();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error while loading balancers from file on SetupAutoRefresh");
            }

            // A separate try, so a bad account file still leaves the cached balancers loaded.
            try
            {
                var options = _appOptionsManager.AccountOptions.Load();

                // Both token and user must be stored; otherwise no refresh starts here.
                if (options.Token != null && options.User != null)
                {
                    RefreshBalancersInBackground();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error while loading AccountOptions from file on SetupAutoRefresh");
            }
        }

        /// <summary>
        /// Refreshes only if refreshing task is completed
        /// </summary>
        public Task FastForceRefreshBalancersAsync()
        {
            // Unlike RefreshAsync there is no time threshold: whenever the previous task has
            // completed, a new fast fetch starts.
            if (_refreshingTask.IsCompleted)
            {
                _refreshingTask = RefreshInternalAsync(fast: true);
            }

            // A caller with no balancer yet waits for the refresh that is already running.
            return _refreshingTask;
        }

        public Task RefreshAsync()
        {
            // The threshold applies only when a list exists; with an empty list every call
            // refreshes. Example: refreshed at 10:00 with balancers, a call at 10:03 has a delta
            // of 3 minutes and returns at once, while a call at 10:06 starts a refresh.
            if (_balancers.Length > 0)
            {
                var dateDelta = DateTime.UtcNow - _lastRefreshedAt;

                if (dateDelta < TimeSpan.FromMinutes(5))
                {
                    Logger.Trace("skip refresh due to time threshold {delta}", dateDelta);
                    return Task.CompletedTask;
                }
            }

            if (_refreshingTask.IsCompleted)
            {
                _refreshingTask = RefreshInternalAsync();
            }

            return _refreshingTask;
        }

        private async Task RefreshInternalAsync(bool fast = false)
        {
            Logger.Info($"Refreshing balancers at {VoiceHotKeyBackendClient.VoiceHotKeyBackendBaseAddress}");

            // Stays empty when the request throws, so a failed fetch falls through to the cached
            // list below.
            var response = new BalancersResponse(Array.Empty<BalancerDto>());

            try
            {
                response = fast
                    ? await _client.GetBalancersFastAsync(CancellationToken.None)
                    : await _client.GetBalancersAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                // Fetch errors end here and are only traced.
                Logger.Trace(ex, "Balancers refresh error");
            }

            if (response.Items.Any())
            {
                // Loading gives the shared options instance, so assigning Items and saving writes
                // the new list to the balancers file.
                var options = await _appOptionsManager.Balancers.LoadAsync();
                options.Items = response.Items;
                await _appOptionsManager.Balancers.SaveAsync();
                _lastRefreshedAt = DateTime.UtcNow;

                Logger.Trace("Balancers refreshed count = {count}", response.Items.Length);
            }
            else
            {
                Logger.Trace("Balancers refreshed but items was empty. Using old one");
                // Rebuilds the response from the current list so the code below runs the same on
                // both paths; _lastRefreshedAt is left unchanged, so the next RefreshAsync is not
                // held back by the threshold.
                response = new BalancersResponse(_balancers.Select(x => x.Dto).ToArray());
            }

            // Blacklist state is carried over by Uuid.
            var balancerInfos = response.Items.Select(x => new BalancerInfo(x)
            {
                BlacklistTimestamp = _balancers
                    .FirstOrDefault(y => y.Dto.Uuid == x.Uuid)
                    ?.BlacklistTimestamp
            }).ToArray();

            var pingTasks = new List<Task<bool>>();
            foreach (var balancer in balancerInfos)
            {
                // List order decides. Earlier balancers that are blacklisted already have pings
                // started; those keep running after the return and update their entries in
                // balancerInfos, which is now the live list. Example: with A blacklisted and B
                // not, A is pinged, B is reached, and the method returns without waiting for A.
                if (balancer.InBlacklist == false)
                {
                    _balancers = balancerInfos;
                    // the first balancer not in blacklist will be used. no need to ping all
                    return;
                }

                var dto = balancer.Dto;
                // The continuation turns a faulted ping into false and records the outcome on the
                // entry in balancerInfos before the loop below reads the result.
                var pingTask = _client.PingBalancerAsync(dto)
                    .ContinueWith(x =>
                    {
                        if (x.IsFaulted)
                        {
                            Logger.Error(x.Exception, "Error while pinging balancer {uuid}", dto.Uuid);
                            MoveToBlackList(balancerInfos, dto);
                            return false;
                        }

                        if (x.Result)
                        {
                            RemoveFromBlackList(balancerInfos, dto);
                        }
                        else
                        {
                            MoveToBlackList(balancerInfos, dto);
                        }

                        return x.Result;
                    });

                pingTasks.Add(pingTask);
            }

            // Reached only when every balancer is blacklisted. It waits until one ping answers
            // true or all have answered false; pings still running after a success go on updating
            // their entries.
            while (pingTasks.Any())
            {
                var completedTask = await Task.WhenAny(pingTasks);
                if (completedTask.Result)
                {
                    break;
                }

                pingTasks.Remove(completedTask);
            }

            // With an empty list this assigns an empty array.
            _balancers = balancerInfos;
        }

        /// <summary>
        /// The first balancer that is not blacklisted and passes the filter, or null.
        /// </summary>
        public BalancerDto? GetOrDefault(Func<BalancerDto, bool>? filter = null)
        {
            // The list keeps the fetched order, so the first eligible entry wins.
            foreach (var balancer in _balancers)
            {
                if (balancer.InBlacklist == false && (filter == null || filter(balancer.Dto)))
                {
                    return balancer.Dto;
                }
            }

            return null;
        }

        public void RefreshBalancersInBackground()
        {
            Task.Run(RefreshAsync)
                .ContinueWith(x =>
                {
                    Logger.Error(x.Exception, "Error while refreshing balancers");
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public bool HasBalancers()
        {
            return _balancers.Any(x => x.InBlacklist == false);
        }

        private static void RemoveFromBlackList(BalancerInfo[] balancers, BalancerDto balancer)
        {
            // Matches by Uuid; an unknown Uuid changes nothing.
            var balancerInfo = balancers.FirstOrDefault(x => x.Dto.Uuid == balancer.Uuid);
            if (balancerInfo != null)
            {
                balancerInfo.BlacklistTimestamp = null;
            }
        }

        private static void MoveToBlackList(BalancerInfo[] balancers, BalancerDto balancer)
        {
            var balancerInfo = balancers.FirstOrDefault(x => x.Dto.Uuid == balancer.Uuid);
            if (balancerInfo != null)
            {
                balancerInfo.BlacklistTimestamp = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Marks the entry in the current list; the next refresh copies the mark to the new list by
        /// Uuid.
        /// </summary>
        public void MoveToBlackList(BalancerDto balancer)
        {
            MoveToBlackList(_balancers, balancer);
        }
    }
}
