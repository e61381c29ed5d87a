/*
 * Keeps an ordered list of AI servers, each with an optional blacklist mark, and hands out the
 * first unmarked one. The list is seeded from saved AI options. Refreshes then replace it: they
 * fetch from the backend, save the result, and carry blacklist marks over by Uuid. When every
 * leading server is marked, a refresh pings them until one answers. Both refresh entry points
 * share one running task, so overlapping callers don't start a second fetch.
 */
using System.Linq;
using Avalonia.Threading;
using NLog;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Services.VoiceHotKeyService
{
    /// <summary>
    /// Pairs a server entry with a blacklist mark; the code reads only whether the timestamp is
    /// set, through InBlacklist.
    /// </summary>
    internal class AIServerInfo
    {
        public AIServerDto Dto { get; }
        public DateTime? BlacklistTimestamp { get; set; }

        public bool InBlacklist => BlacklistTimestamp.HasValue;

        public AIServerInfo(AIServerDto dto)
        {
            Dto = dto;
        }

        /// <summary>
        /// Copies only Dto, so the clone starts without a blacklist mark.
        /// </summary>
        public AIServerInfo Clone()
        {
            return new AIServerInfo(Dto);
        }
    }

    internal class AIServersManager
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly VoiceHotKeyBackendClient _client;
        private readonly IAppOptionsManager _appOptionsManager;
        private DateTime _lastRefreshedAt = DateTime.MinValue;
        private AIServerInfo[] _servers = Array.Empty<AIServerInfo>();
        /// <summary>
        /// A single built-in entry at the backend base address, used only when a refresh gets no
        /// items and no earlier servers exist.
        /// </summary>
        private readonly AIServerDto[] _fallbackServers = new[] { new AIServerDto("api", Guid.Parse("a586b0e9-2c65-4343-902a-ee6cc718559a"), VoiceHotKeyBackendClient.VoiceHotKeyBackendBaseAddress) };

        /// <summary>
        /// Shared by both refresh entry points; starting as completed lets the first call begin a
        /// refresh.
        /// </summary>
        private Task _refreshingTask = Task.CompletedTask;

        public AIServersManager(VoiceHotKeyBackendClient client, IAppOptionsManager appOptionsManager)
        {
            _client = client;
            _appOptionsManager = appOptionsManager;
        }

        /// <summary>
        /// Loads cached servers first so GetOrDefault has entries before any network call, then
        /// starts a background refresh only when both a token and a user are saved. The two steps
        /// catch separately, so a failed AI options load doesn't stop the account check.
        /// </summary>
        public void SetupAutoRefresh()
        {
            try
            {
                var options = _appOptionsManager.AI.Load();

                // An empty saved list leaves the current servers untouched.
                if (options.Servers.Any())
                {
                    _servers = options.Servers.Select(x => new AIServerInfo(x)).ToArray();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error while loading AI servers from file on SetupAutoRefresh");
            }
            try
            {
                var options = _appOptionsManager.AccountOptions.Load();

                if (options.Token != null && options.User != null)
                {
                    RefreshInBackground();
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
        public Task FastForceRefreshAsync()
        {
            // Ignores the five-minute threshold; while a refresh runs it returns a completed task
            // instead of the running one, so callers don't wait for it.
            if (_refreshingTask.IsCompleted)
            {
                _refreshingTask = RefreshInternalAsync(fast:true);
                return _refreshingTask;
            }
            return Task.CompletedTask;
        }
        
        public Task RefreshAsync()
        {
            // The threshold applies only when servers exist: a call three minutes after the last
            // successful refresh returns at once, while an empty list always refreshes.
            if (_servers.Length > 0)
            {
                var dateDelta = DateTime.UtcNow - _lastRefreshedAt;

 if (dateDelta < TimeSpan.FromMinutes(5))
                {
                    Logger.Trace("skip refresh due to time threshold {delta}", dateDelta);
                    return Task.CompletedTask;
                }
            }


            // Joins a running refresh rather than starting another one.
            if (_refreshingTask.IsCompleted)
            {
                _refreshingTask = RefreshInternalAsync();
            }
            return _refreshingTask;
        }

        private async Task RefreshInternalAsync(bool fast = false)
        {
            Logger.Info($"Refreshing AI servers at {VoiceHotKeyBackendClient.VoiceHotKeyBackendBaseAddress}");

            // Starts empty so that a failed fetch, whose error is only traced, falls through to
            // the old-list or fallback branch.
            AIServersResponse response = new AIServersResponse(Array.Empty<AIServerDto>());

            try
            {
                if (fast)
                {
                    response = await _client.GetAIServersFastAsync(CancellationToken.None);
                }
                else
                {
                    response = await _client.GetAIServersAsync(CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "AI Servers refresh error");
            }

            if (response.Items.Any())
            {
                // save new options
                AIOptions options = await _appOptionsManager.AI.LoadAsync();
                options.Servers = response.Items;
                await _appOptionsManager.AI.SaveAsync();
                // Set only here, so the old-list and fallback paths leave the threshold open and
                // the next RefreshAsync tries again.
                _lastRefreshedAt = DateTime.UtcNow;
                
                Logger.Trace("AI servers refreshed count = {count}", response.Items.Length);
            }
            else if (_servers.Any())
            {
                Logger.Trace("AI servers refreshed but items was empty. Using old one");
                response = new AIServersResponse(_servers.Select(x => x.Dto).ToArray());
            }
            else
            {
                Logger.Trace("AI servers refreshed but items was empty and no previous available. use fallback");
                response = new AIServersResponse(_fallbackServers);
            }

            // Carries blacklist marks over from the current list by Uuid; servers not found there
            // start unmarked.
            var serverInfos = response.Items.Select(x => new AIServerInfo(x)
            {
                BlacklistTimestamp = _servers
                    .FirstOrDefault(y => y.Dto.Uuid == x.Uuid)
                    ?.BlacklistTimestamp
            }).ToArray();

            var pingTasks = new List<Task<bool>>();
            foreach (var server in serverInfos)
            {
                // Example: with A and B marked and C unmarked, pings start for A and B, then C
                // ends the method at once; the pending ping results later update these same
                // objects, which by then are the current list.
                if (server.InBlacklist == false)
                {
                    _servers = serverInfos;
                    // the first server not in blacklist will be used. no need to ping all
                    return;
                }

                var dto = server.Dto;
                // A faulted ping counts as a failure and marks the server; a true result clears
                // its mark.
                var pingTask = _client.PingAIServerAsync(dto)
                    .ContinueWith(x =>
                    {
                        if (x.IsFaulted)
                        {
                            Logger.Error(x.Exception, "Error while pinging AI server {uuid}", dto.Uuid);
                            MoveToBlackList(serverInfos, dto);
                            return false;
                        }

                        if (x.Result)
                        {
                            RemoveFromBlackList(serverInfos, dto);
                        }
                        else
                        {
                            MoveToBlackList(serverInfos, dto);
                        }

                        return x.Result;
                    });

                pingTasks.Add(pingTask);
            }

            // Reached only when every server is marked. It waits until one ping succeeds or all
            // fail; the remaining pings keep running and still update marks.
            while (pingTasks.Any())
            {
                var completedTask = await Task.WhenAny(pingTasks);
                if (completedTask.Result)
                {
                    break;
                }
                else
                {
                    pingTasks.Remove(completedTask);
                }
            }

            _servers = serverInfos;
        }

        /// <summary>
        /// Returns the first unmarked server in list order, or null when the list is empty or every
        /// entry is marked.
        /// </summary>
        public AIServerDto? GetOrDefault()
        {
            // use first available server
            foreach (var server in _servers)
            {
                if (server.InBlacklist == false)
                {
                    return server.Dto;
                }
            }

            return null;
        }

        public void RefreshInBackground()
        {


            // Task.Run unwraps the returned task, so faults of the refresh itself reach the
            // continuation, which only logs them.
            Task.Run(RefreshAsync)
                .ContinueWith(x =>
                {
                    Logger.Error(x.Exception, "Error while refreshing AI servers on SetupAutoRefresh");
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public bool HasServers()
        {
            return _servers.Any(x => x.InBlacklist == false);
        }

        /// <summary>
        /// Matches by Uuid and does nothing when the server isn't in the given array.
        /// </summary>
        private static void RemoveFromBlackList(AIServerInfo[] servers, AIServerDto server)
        {
            var serverInfo = servers.FirstOrDefault(x => x.Dto.Uuid == server.Uuid);
            if (serverInfo != null)
            {
                serverInfo.BlacklistTimestamp = null;
            }
        }

        /// <summary>
        /// Matches by Uuid and does nothing when the server isn't in the given array; the timestamp
        /// is the time of marking, in UTC.
        /// </summary>
        public static void MoveToBlackList(AIServerInfo[] servers, AIServerDto server)
        {
            var serverInfo = servers.FirstOrDefault(x => x.Dto.Uuid == server.Uuid);
            if (serverInfo != null)
            {
                serverInfo.BlacklistTimestamp = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Marks the server in the current list; a later refresh carries the mark over by Uuid.
        /// </summary>
        public void MoveToBlackList(AIServerDto server)
        {
            MoveToBlackList(_servers, server);
        }
    }
}
