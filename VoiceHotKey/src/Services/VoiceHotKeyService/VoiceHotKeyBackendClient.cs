/*
 * Talks to the speech backend over HTTP: it authenticates the device or user, keeps the stored
 * account options (token, user, license) in step with each auth response, lists balancers, AI
 * servers and models, and sends transcription, file upload, completion, user config and
 * problem-report requests. Clients come from CreateApiClient or CreateNoPolicyClient, which read
 * the saved token and UI culture when they are created, so a token saved later reaches only
 * clients created after that. Every non-success response goes through EnsureIsSuccessAsync, which
 * turns the server's error JSON into a typed ApiErrorException carrying the parsed ErrorResponse
 * in its Data. TranscribeAsync and CompleteAsync first make sure a token exists, then try the
 * balancers or AI servers their managers hand out, blacklisting failing ones until one succeeds,
 * an error must be rethrown, or none are left.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Polly;
using Polly.Extensions.Http;
using VoiceHotKey.Core;
using VoiceHotKey.Exceptions;
using VoiceHotKey.Extensions;
using VoiceHotKey.Lang;
using VoiceHotKey.Settings;
using VoiceHotKey.UI;
using VoiceHotKey.Utils;

namespace VoiceHotKey.Services.VoiceHotKeyService;

class VoiceHotKeyBackendClient
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ISystemInformationService _systemInformationService;
    private readonly IUpdatesManagement _updatesManagement;
    /// <summary>
    /// Holds AccountOptions, the persisted token, user and license that every auth method rewrites
    /// and that AddDefaultHeaders reads when building a client.
    /// </summary>
    private readonly IAppOptionsManager _appOptionsManager;

    /// <summary>
    /// The API host, without a trailing slash: VOICEHOTKEY_BACKEND_URL when set, otherwise the
    /// product's own.
    /// </summary>
    public static string VoiceHotKeyBackendBaseAddress { get; set; } =
        Environment.GetEnvironmentVariable("VOICEHOTKEY_BACKEND_URL") is { Length: > 0 } url
            ? url.TrimEnd('/')
            : "https://api.speech-backend.example";

    public VoiceHotKeyBackendClient(
        IHttpClientFactory httpClientFactory,
        ISystemInformationService systemInformationService,
        IUpdatesManagement updatesManagement,
        IAppOptionsManager appOptionsManager)
    {
        _httpClientFactory = httpClientFactory;
        _systemInformationService = systemInformationService;
        _updatesManagement = updatesManagement;
        _appOptionsManager = appOptionsManager;
    }

    /// <summary>
    /// Polly policy that retries up to three more times on transient failures
    /// (HttpRequestException, 5xx or 408 responses), waiting 2^attempt seconds between tries: 2 s,
    /// then 4 s, then 8 s. A call that keeps failing therefore takes at least 14 s of waiting
    /// before its last error comes back.
    /// </summary>
    internal static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
    {
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .WaitAndRetryAsync(3, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
    }

    /// <summary>
    /// Same as BuildDefaultQuery plus an info parameter holding the system information serialized
    /// to JSON through the source-generated context. The auth request, me and ping calls use it.
    /// </summary>
    private string BuildQuery(string url)
    {
        var query = BuildDefaultQuery(url);

        var data = JsonSerializer.Serialize(_systemInformationService.GetInfo(), InfoDataSourceGenerationContext.Custom.InfoData);

        return QueryHelpers.AddQueryString(query, "info", data);
    }

    /// <summary>
    /// The app parameter value; for example, a formatted version of 1.2.3 gives win-1.2.3.
    /// </summary>
    private string GetAppVersionParam()
    {
        return "win-" + _updatesManagement.GetFormattedVersion();
    }

    /// <summary>
    /// Appends device_id, then os, then app to the given URL. Most backend and balancer calls pass
    /// their URL through here, but the server, balancer and model lists and the user config calls
    /// do not.
    /// </summary>
    private string BuildDefaultQuery(string url)
    {
        return QueryHelpers.AddQueryString(
            QueryHelpers.AddQueryString(
                QueryHelpers.AddQueryString(url, "device_id", _systemInformationService.GetDeviceId()),
                "os", _systemInformationService.GetOS()),
            "app", GetAppVersionParam()
        );
    }

    /// <summary>
    /// Clears token, user and license together and saves once. Clients created afterwards carry no
    /// Authorization header, and because Token and User are both null, the next EnsureHasTokenAsync
    /// registers the device anonymously again.
    /// </summary>
    public async Task LogoutAsync()
    {
        var accountOptions = await _appOptionsManager.AccountOptions.LoadAsync();
        accountOptions.Token = null;
        accountOptions.User = null;
        accountOptions.License = null;
        await _appOptionsManager.AccountOptions.SaveAsync();
    }

    /// <summary>
    /// Overload that builds its own API client; the next overload lets the caller supply the
    /// client.
    /// </summary>
    public Task<AuthNonRegisteredResponse> AuthNonRegisteredAsync(CancellationToken cancellationToken = default)
    {
        return AuthNonRegisteredAsync(CreateApiClient(), cancellationToken);
    }

    /// <summary>
    /// Registers this device as an anonymous user. It posts device id, OS and app version in the
    /// body (they are also in the query), throws the typed ApiErrorException from
    /// EnsureIsSuccessAsync on a non-success status, and stores the returned license and token.
    /// </summary>
    public async Task<AuthNonRegisteredResponse> AuthNonRegisteredAsync(HttpClient httpClient, CancellationToken cancellationToken = default)
    {
        var deviceInfo = _systemInformationService.GetDeviceId();
        var osInfo = _systemInformationService.GetOS();
        var version = GetAppVersionParam();
        var request = new AuthNonRegisteredRequest(deviceInfo, osInfo, version);
        var url = VoiceHotKeyBackendBaseAddress + "/auth/non-registered";
        url = BuildDefaultQuery(url);

        using var response = await httpClient.PostAsJsonAsync(url, request, BackendSourceGenerationContext.Custom.AuthNonRegisteredRequest, cancellationToken);

        await EnsureIsSuccessAsync("auth non-registered", response, cancellationToken);

        var userResponse = await response.Content.ReadFromJsonAsync(BackendPascalSourceGenerationContext.Custom.AuthNonRegisteredResponse, cancellationToken:
                cancellationToken);

        // Also clears any stored User, because the overload for this response type always does.
        await UpdateAccountOptionsAsync(userResponse);

        return userResponse;
    }

    /// <summary>
    /// Sends the code entered for the auth request with this uuid. On success, the returned user
    /// and license replace the stored ones, and the token does too when it is non-empty.
    /// </summary>
    public async Task<UserResponse> SubmitCodeRequestAsync(Guid uuid, string code, CancellationToken cancellationToken)
    {
        var httpClient = CreateApiClient();
        var url = VoiceHotKeyBackendBaseAddress + "/auth/request/code";
        url = BuildDefaultQuery(url);

        using var response = await httpClient.PostAsJsonAsync(url, new SubmitCodeRequest(uuid, code), BackendSourceGenerationContext.Custom.SubmitCodeRequest, cancellationToken);

        await EnsureIsSuccessAsync("request submit", response, cancellationToken);

        var userResponse = await response.Content.ReadFromJsonAsync(BackendPascalSourceGenerationContext.Custom.UserResponse,
            cancellationToken: cancellationToken);

        await UpdateAccountOptionsAsync(userResponse);

        return userResponse;
    }

    /// <summary>
    /// Polls the wait endpoint until the auth request with this uuid completes. Each pass builds a
    /// fresh client, so it uses whatever token is stored at that moment. A TaskCanceledException
    /// not caused by the caller's token, such as an HttpClient timeout, starts another pass; a
    /// non-success status throws out of the loop instead of polling again.
    /// </summary>
    public async Task<UserResponse> WaitRequestAsync(Guid uuid, CancellationToken cancellationToken)
    {
        while (true)
        {
            // Checked at the top of each pass, so cancelling between passes ends the wait before
            // another request is sent.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var httpClient = CreateApiClient();
                var url = $"{VoiceHotKeyBackendBaseAddress}/auth/request/wait?uuid={uuid}";
                url = BuildDefaultQuery(url);

                using var response = await httpClient.GetAsync(url, cancellationToken);

                await EnsureIsSuccessAsync("request wait", response, cancellationToken);

                var userResponse = await response.Content.ReadFromJsonAsync(BackendPascalSourceGenerationContext.Custom.UserResponse,
                    cancellationToken: cancellationToken);

                await UpdateAccountOptionsAsync(userResponse);
                return userResponse;
            }
            catch (TaskCanceledException)
            {
                // Rethrows only when the caller cancelled; any other cancellation is treated as
                // not ready yet and the loop polls again.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }

    /// <summary>
    /// Starts an email login with the trimmed email plus device and system info in the query. The
    /// parsed response is returned without touching the stored account options.
    /// </summary>
    public async Task<AuthRequestResponse> AuthRequestAsync(string email, CancellationToken cancellationToken)
    {
        var httpClient = CreateApiClient();
        var url = QueryHelpers.AddQueryString(VoiceHotKeyBackendBaseAddress + "/auth/request", "email", email.Trim());
        url = BuildQuery(url);
        using var response = await httpClient.GetAsync(url, cancellationToken);
        await EnsureIsSuccessAsync("auth request", response, cancellationToken);

        return await response.Content.ReadFromJsonAsync(BackendSourceGenerationContext.Custom.AuthRequestResponse,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Fetches the current user with the stored token and syncs token, user and license.
    /// Global.RefreshOnFocus is cleared before the request, so even when the request fails, the
    /// refresh check in CompleteAsync and TranscribeAsync is skipped until something sets the flag
    /// again.
    /// </summary>
    public async Task<UserResponse> MeAsync(HttpClient client, CancellationToken cancellationToken)
    {
        Global.RefreshOnFocus = false;
        var url = BuildQuery(VoiceHotKeyBackendBaseAddress + "/auth/me");
        using var response = await client.GetAsync(url, cancellationToken);
        await EnsureIsSuccessAsync("me", response, cancellationToken);

        var userResponse = await response.Content.ReadFromJsonAsync(BackendPascalSourceGenerationContext.Custom.UserResponse,
            cancellationToken: cancellationToken);
        await UpdateAccountOptionsAsync(userResponse);
        return userResponse;
    }

    /// <summary>
    /// Same request as MeAsync(CancellationToken), but on a client from CreateNoPolicyClient.
    /// </summary>
    public Task<UserResponse> FastMeAsync(CancellationToken cancellationToken = default)
    {
        return MeAsync(CreateNoPolicyClient(), cancellationToken); //do not use retries
    }

    public Task<UserResponse> MeAsync(CancellationToken cancellationToken)
    {
        return MeAsync(CreateApiClient(), cancellationToken);
    }

    /// <summary>
    /// The Fast variants here and for balancers and models differ from the plain ones only in the
    /// client: CreateNoPolicyClient instead of CreateApiClient.
    /// </summary>
    public Task<AIServersResponse> GetAIServersFastAsync(CancellationToken cancellationToken)
    {
        return GetAIServersAsync(CreateNoPolicyClient(), cancellationToken);
    }

    public Task<AIServersResponse> GetAIServersAsync(CancellationToken cancellationToken)
    {
        return GetAIServersAsync(CreateApiClient(), cancellationToken);
    }

    /// <summary>
    /// Lists AI servers from the main host with no default query parameters. A JSON null body comes
    /// back as null.
    /// </summary>
    private async Task<AIServersResponse> GetAIServersAsync(HttpClient client, CancellationToken cancellationToken)
    {
        using var response = await client.GetAsync(VoiceHotKeyBackendBaseAddress + "/ai/servers", cancellationToken);
        await EnsureIsSuccessAsync("GetAIServers", response, cancellationToken);

        return await response.Content.ReadFromJsonAsync(BackendSourceGenerationContext.Custom.AIServersResponse,
            cancellationToken: cancellationToken);
    }

    public Task<BalancersResponse> GetBalancersAsync(CancellationToken cancellationToken)
    {
        return GetBalancersAsync(CreateApiClient(), cancellationToken);
    }

    public Task<BalancersResponse> GetBalancersFastAsync(CancellationToken cancellationToken)
    {
        return GetBalancersAsync(CreateNoPolicyClient(), cancellationToken);
    }

    /// <summary>
    /// Lists balancers the same way as GetAIServersAsync; a JSON null body comes back as null.
    /// </summary>
    private async Task<BalancersResponse> GetBalancersAsync(HttpClient client, CancellationToken cancellationToken)
    {
        using var response = await client.GetAsync(VoiceHotKeyBackendBaseAddress + "/balancers", cancellationToken);
        await EnsureIsSuccessAsync("GetBalancers", response, cancellationToken);

        return await response.Content.ReadFromJsonAsync(BackendSourceGenerationContext.Custom.BalancersResponse,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Makes sure a token exists before a request and returns at once when one is stored. With no
    /// token and no stored user, it registers the device anonymously. With no token but a stored
    /// user, it does nothing, and the request goes out without an Authorization header.
    /// </summary>
    public async Task EnsureHasTokenAsync()
    {
        var optionsInstance = await _appOptionsManager.AccountOptions.LoadAsync();
        if (optionsInstance.Token != null)
            return;
        if (optionsInstance.User == null)
        {
            // Caps anonymous registration at 25 seconds. On expiry the cancellation exception
            // propagates to the caller; in TranscribeAsync and CompleteAsync this happens before
            // any balancer or server is tried.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(25));
            var response = await AuthNonRegisteredAsync(cts.Token);
            await UpdateAccountOptionsAsync(response);
        }
    }

    /// <summary>
    /// Applies an anonymous-auth response. License is overwritten whenever it differs, and becomes
    /// null when the response or its license is null. Any stored User is cleared, since this
    /// response type carries no user. Token changes only when the response has a non-empty one, so
    /// a null response keeps the old token. Saves once, and only if something changed.
    /// </summary>
    private async Task UpdateAccountOptionsAsync(AuthNonRegisteredResponse? response)
    {
        var updated = false;
        var accountOptionsInstance = await _appOptionsManager.AccountOptions.LoadAsync();
        // Equals here is object.Equals, so it uses the license type's own equality and treats two
        // nulls as equal.
        if (!Equals(accountOptionsInstance.License, response?.License))
        {
            accountOptionsInstance.License = response?.License;
            updated = true;
        }

        if (!Equals(accountOptionsInstance.User, null))
        {
            accountOptionsInstance.User = null;
            updated = true;
        }

        if (!string.IsNullOrEmpty(response?.Token)) // change only if there is a value. 
        {
            accountOptionsInstance.Token = response.Token;
            updated = true;
        }

        if (updated)
            await _appOptionsManager.AccountOptions.SaveAsync();
    }

    /// <summary>
    /// Same sync for a user response, except User is copied from the response, so a null response
    /// clears it. Example: stored token T1 and license L1, response with an empty token and license
    /// L2; License becomes L2, Token stays T1, and one save happens.
    /// </summary>
    private async Task UpdateAccountOptionsAsync(UserResponse? userResponse)
    {
        var updated = false;
        var accountOptionsInstance = await _appOptionsManager.AccountOptions.LoadAsync();
        if (!Equals(accountOptionsInstance.License, userResponse?.License))
        {
            accountOptionsInstance.License = userResponse?.License;
            updated = true;
        }

        if (!Equals(accountOptionsInstance.User, userResponse?.User))
        {
            accountOptionsInstance.User = userResponse?.User;
            updated = true;
        }

        if (!string.IsNullOrEmpty(userResponse?.Token)) // change only if there is a value. 
        {
            accountOptionsInstance.Token = userResponse.Token;
            updated = true;
        }

        if (updated)
            await _appOptionsManager.AccountOptions.SaveAsync();
    }

    /// <summary>
    /// Runs one completion with failover across AI servers. The steps run in this order: ensure a
    /// token, load servers if none are known, optionally refresh user info, then try servers until
    /// one answers. Each attempt has its own timeout.
    /// </summary>
    public async Task<CompletionResponse> CompleteAsync(
        AIServersManager serversManager,
        CompletionRequest completionRequest,
        TimeSpan timeout)
    {
        await EnsureHasTokenAsync();

        // With an empty list, it fetches once before picking. If the list is still empty,
        // GetOrDefault yields null, the loop never runs, and the no-balancers error below is
        // thrown.
        if (!serversManager.HasServers())
            await serversManager.FastForceRefreshAsync();

        // The user refresh is best effort: failures are only logged, so a completion never stops
        // because of it.
        if (Global.RefreshOnFocus)
        {
            try
            {
                await MeAsync(CreateNoPolicyClient(), CancellationToken.None);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "failed to refresh user info");
            }
        }

        // Stays null until a server fails; when it is non-null at success time, failover happened
        // and a background refresh is started.
        Exception? lastException = null;

        var serverDto = serversManager.GetOrDefault();

        while (serverDto != null)
        {
            try
            {
                // A fresh timeout per server, so the worst case is about timeout times the number
                // of servers tried.
                using var cts = new CancellationTokenSource(timeout);

                var completionResponse = await CompleteAsync(serverDto, completionRequest, cts.Token);

                if (lastException != null) //if a retry attempt is successful, refresh all servers
                    serversManager.RefreshInBackground();

                return completionResponse;
            }
            catch (LicenseApiException licenseApiException)
            {
                Logger.Error(licenseApiException, "problem with license. failed to transcribe on {balancer}", serverDto);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "failed to transcribe on {server}", serverDto);
                // An ErrorResponse with Stop set to true, attached by ErrorResponseToException,
                // makes the error leave unchanged instead of moving to the next server.
                if (ex.Data.Contains("ErrorResponse") && ex.Data["ErrorResponse"] is ErrorResponse errorResponse &&
                    errorResponse.Stop == true)
                    throw;

                // Any other failure, including the completion timeout AppException, blacklists the
                // server and picks the next; the loop ends when GetOrDefault returns null.
                serversManager.MoveToBlackList(serverDto);
                serverDto = serversManager.GetOrDefault();

                lastException = ex;
            }
        }

        // If at least one server failed, the last error's message is wrapped. Otherwise no server
        // was ever available, so a background refresh starts and the no-balancers error is thrown.
        if (lastException != null)
            throw new AppException(Resources.Error + ": " + lastException.Message, lastException);

        serversManager.RefreshInBackground();
        throw new AppException(Resources.NoBalancersAvailableTryAgainLater);
    }

    /// <summary>
    /// Transcribes a recording or an uploaded file through balancers with failover. For files, it
    /// uploads once per balancer and then polls TranscribeFileAsync, which returns null whenever
    /// the progress stream closes without a result. For voice, it posts the audio once. User
    /// cancellation, license errors and timeouts end the whole call; NoOnlineFarms skips that
    /// balancer only for this call, and other errors blacklist it.
    /// </summary>
    public async Task<TranscribeResponse> TranscribeAsync(
        BalancersManager balancerManager,
        string pathToWavFile,
        TranscribeCompletionData? transcribeCompletionData,
        TranscribeRequestOptions transcribeOptions,
        IProgress<UploadProgress>? uploadProgress,
        IProgress<TranscribeProgress>? transcribeProgress,
        TimeSpan timeout,
        Action<Status> statusChanged,
        CancellationToken userCancellationToken)
    {
        await EnsureHasTokenAsync();

        // Same one-time fetch as in CompleteAsync when no balancers are known; if the list is
        // still empty, the call ends with the no-balancers error.
        if (!balancerManager.HasBalancers())
            await balancerManager.FastForceRefreshBalancersAsync();

        if (Global.RefreshOnFocus)
        {
            try
            {
                await MeAsync(CreateNoPolicyClient(), CancellationToken.None);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "failed to refresh user info");
            }
        }

        Exception? lastException = null;

        var balancerDto = balancerManager.GetOrDefault();

        // Balancers that answered NoOnlineFarms during this call. They are skipped by the filter
        // below but not blacklisted, so later calls can use them again.
        List<Guid>? noOnlineFarmsBalancerUuids = null;
        while (balancerDto != null)
        {
            Logger.Trace("Attempt for balancer {name}", balancerDto.Name);
            try
            {
                if (transcribeOptions.IsFile)
                {
                    Logger.Trace("Uploading File path:{filePath}", pathToWavFile);
                    var uploadResult = await UploadFileAsync(balancerDto, pathToWavFile, transcribeOptions, uploadProgress, timeout, userCancellationToken);
                    Logger.Trace("Uploading File Success path:{filePath}", pathToWavFile);

                    // Resets the caller's progress display before polling starts.
                    transcribeProgress?.Report(TranscribeProgress.Empty);
                    // At most 30 polls. Each poll reads the stream until it closes, so a long job
                    // can reconnect up to 30 times before giving up on this balancer.
                    for (var attempt = 0; attempt < 30; attempt++)
                    {
                        Logger.Trace("Transcribe File attempt:{attempt} uuid:{uuid} path:{filePath}", attempt, uploadResult.Uuid, pathToWavFile);
                        var result = await TranscribeFileAsync(balancerDto, uploadResult.Uuid, transcribeOptions,
                            transcribeProgress, timeout, userCancellationToken);
                        if (result != null)
                        {
                            if (lastException != null) //if a retry attempt is successful, refresh all balancers
                                balancerManager.RefreshBalancersInBackground();

                            Logger.Trace("Transcribe File Success attempt:{attempt} uuid:{uuid} path:{filePath}", attempt, uploadResult.Uuid, pathToWavFile);
                            return result;
                        }
                    }

                    Logger.Error("max attempts reached!");
                    // This AppException has no inner exception, so the general catch below
                    // blacklists the balancer, and the next balancer gets a fresh upload.
                    throw new AppException(Resources.FailedToTranscribe);
                }

                Logger.Trace("Transcribe Voice path:{filePath}", pathToWavFile);
                var transcribeResponse = await TranscribeVoiceAsync(balancerDto, pathToWavFile, transcribeCompletionData, timeout,
                    statusChanged, userCancellationToken);
                if (lastException != null && lastException is not NoOnlineFarmsException)
                    //if a retry attempt is successful, refresh all balancers
                    balancerManager.RefreshBalancersInBackground();

                Logger.Trace("Transcribe Voice Success path:{filePath}", pathToWavFile);
                return transcribeResponse;
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (LicenseApiException licenseApiException)
            {
                Logger.Error(licenseApiException, "problem with license. failed to transcribe on {balancer}", balancerDto);
                throw;
            }
            catch (OperationCanceledException exception)
            {
                if (userCancellationToken.IsCancellationRequested)
                    throw new UserCancelException(Resources.CancelledByUser);

                throw new AppException(Resources.TranscriptionCancelledTimeout, exception);
            }
            catch (Exception ex)
            {
                // The helpers wrap their own timeouts in an AppException whose inner exception is
                // an OperationCanceledException. A timeout stops failover, and the code after the
                // loop rethrows it as FailedToTranscribe.
                if (ex is AppException appException && appException.InnerException is OperationCanceledException)
                {
                    Logger.Error(ex, "timeout on {balancer}", balancerDto);
                    lastException = ex;
                    break;
                }

                ExceptionUtils.EnsureHostReachable(ex);
                Logger.Error(ex, "failed to transcribe on {balancer}", balancerDto);
                // With Stop set to true in the attached ErrorResponse, the error leaves unchanged
                // and no other balancer is tried.
                if (ex.Data.Contains("ErrorResponse") && ex.Data["ErrorResponse"] is ErrorResponse errorResponse &&
                    errorResponse.Stop == true)
                    throw;

                // NoOnlineFarms is recorded only in the per-call exclusion list and does not set
                // lastException.
                if (ex is NoOnlineFarmsException)
                {
                    //try other balancers
                    noOnlineFarmsBalancerUuids ??= new List<Guid>();
                    noOnlineFarmsBalancerUuids.Add(balancerDto.Uuid);
                }
                else
                {
                    lastException = ex;
                    balancerManager.MoveToBlackList(balancerDto);
                }

                // Once any balancer has reported NoOnlineFarms, later picks filter those out.
                // Example: balancers A and B, and A reports NoOnlineFarms; the filter excludes A,
                // so B is picked next. If B reports it too, nothing is left, lastException stays
                // null, and a background refresh runs before the no-balancers error.
                if (noOnlineFarmsBalancerUuids == null)
                {
                    balancerDto = balancerManager.GetOrDefault();
                }
                else
                {
                    balancerDto = balancerManager.GetOrDefault(x => !noOnlineFarmsBalancerUuids.Contains(x.Uuid));
                }
            }
        }

        // Wraps the last real failure, such as a timeout or the failure from the last blacklisted
        // balancer, with the FailedToTranscribe message.
        if (lastException != null)
            throw new AppException(Resources.FailedToTranscribe + ": " + lastException.Message, lastException);

        balancerManager.RefreshBalancersInBackground();
        throw new AppException(Resources.NoBalancersAvailableTryAgainLater);
    }

    /// <summary>
    /// Posts the raw file bytes as the body to the balancer's /transcribe/file/{name}, with
    /// languages, diarization and file_hash in the query. The stream wrapper reports upload
    /// progress as the body is read. Returns the parsed UploadResponse, whose Uuid
    /// TranscribeFileAsync then polls.
    /// </summary>
    private async Task<UploadResponse> UploadFileAsync(
        BalancerDto balancerDto,
        string pathToWavFile,
        TranscribeRequestOptions options,
        IProgress<UploadProgress>? progress,
        TimeSpan timeout,
        CancellationToken userCancellationToken)
    {
        var timeStamp = Stopwatch.GetTimestamp();

        var client = CreateUploadClient();
        // Disposed only after the request completes, since the content streams from this file.
        await using var fileStream = new UploadProgressFileStream(new FileStream(pathToWavFile, FileMode.Open, FileAccess.Read), progress);
        var fileContent = new StreamContent(fileStream);
        var fileName = Path.GetFileName(pathToWavFile);
        // The file name is URL-encoded because it becomes a path segment; for example, my note.wav
        // becomes my%20note.wav.
        var url = BuildDefaultQuery(balancerDto.Url + "/transcribe/file/" + UrlEncoder.Default.Encode(fileName));
        // Languages are joined with commas, so en and de give languages=en,de. An empty list
        // leaves the parameter out.
        if (_appOptionsManager.Transcribe.Languages.Length > 0)
        {
            url = QueryHelpers.AddQueryString(url, "languages", string.Join(',', _appOptionsManager.Transcribe.Languages));
        }

        if (options.Diarization)
            url = QueryHelpers.AddQueryString(url, "diarization", "true");

        // The hash is computed from the file before the upload starts, which adds a full read of
        // the file.
        url = QueryHelpers.AddQueryString(url, "file_hash", HashUtils.GetHashFromFile(pathToWavFile));
        try
        {
            // Two limits: HttpClient.Timeout at timeout, and this token firing 10 s later, which
            // also covers the error check and the body read that follow the send.
            using var timeoutCts = new CancellationTokenSource(timeout + TimeSpan.FromSeconds(10));

            // Must be set before the first request on this client, since HttpClient rejects
            // Timeout changes once it has sent a request.
            client.Timeout = timeout;

            // Fires on user cancel or on the backstop timeout; the catch below tells them apart by
            // checking the user token.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(userCancellationToken, timeoutCts.Token);
            using var response = await client.PostAsync(url, fileContent, cts.Token);
            await EnsureIsSuccessAsync("upload_file", response, cts.Token);

            var body = await response.Content.ReadAsStringAsync(cts.Token);
            try
            {
                // A JSON null body is turned into an AppException, which is logged with the raw
                // body below and rethrown.
                var data = JsonSerializer.Deserialize(body, BackendSourceGenerationContext.Custom.UploadResponse) ??
                           throw new AppException("Server returned null");
                var elapsedTime = StopwatchUtils.GetElapsedTime(timeStamp);
                Logger.Trace("Upload took: {took}ms with {balancerDto}", elapsedTime, balancerDto);
                return data;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to deserialize response for upload {data}", body);
                throw;
            }
        }
        catch (OperationCanceledException exception)
        {
            // An HttpClient.Timeout expiry also surfaces as an OperationCanceledException, so with
            // the user token not cancelled it is reported as a timeout.
            if (userCancellationToken.IsCancellationRequested)
                throw new UserCancelException(Resources.CancelledByUser);

            throw new AppException(Resources.TranscriptionCancelledTimeout, exception);
        }
    }

    /// <summary>
    /// Opens a streaming GET on /transcribe/file/{uuid} and reads newline-delimited JSON. Each line
    /// is tried as progress (Duration and Progress set), then as an ErrorResponse (Status set),
    /// then as the final TranscribeResponse. It returns the response, throws on errors, and returns
    /// null when the stream ends without a result, which TranscribeAsync treats as a reason to poll
    /// again.
    /// </summary>
    private async Task<TranscribeResponse?> TranscribeFileAsync(BalancerDto balancerDto, string fileUuid,
        TranscribeRequestOptions options, IProgress<TranscribeProgress>? progress, TimeSpan timeout,
        CancellationToken userCancellationToken)
    {
        var client = CreateTranscribeFileClient();
        var urlWithQuery = BuildDefaultQuery(balancerDto.Url + "/transcribe/file/" + fileUuid);

        if (_appOptionsManager.Transcribe.Languages.Length > 0)
        {
            urlWithQuery = QueryHelpers.AddQueryString(urlWithQuery, "languages", string.Join(',', _appOptionsManager.Transcribe.Languages));
        }

        if (options.Diarization)
            urlWithQuery = QueryHelpers.AddQueryString(urlWithQuery, "diarization", "true");

        try
        {
            using var timeoutCts = new CancellationTokenSource(timeout + TimeSpan.FromSeconds(10));
            client.Timeout = timeout;

            using var cts = CancellationTokenSource.CreateLinkedTokenSource(userCancellationToken, timeoutCts.Token);

            // Returns once headers arrive, so lines can be read as the server writes them instead
            // of after the whole body.
            using var response = await client.GetAsync(urlWithQuery, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                .ConfigureAwait(false);
            await EnsureIsSuccessAsync("file-transcribe", response, cts.Token);

            // Set once any progress line has been reported; it decides whether a failing final
            // response should still show its partial text.
            var reportedProgress = false;
            {
                await using var stream = await response.Content.ReadAsStreamAsync(cts.Token);

                using var reader = new StreamReader(stream);

                while (true)
                {
                    // Both checks are needed because the linked token alone may have fired from
                    // the backstop timeout rather than from the user.
                    if (cts.IsCancellationRequested && userCancellationToken.IsCancellationRequested)
                        throw new UserCancelException(Resources.CancelledByUser);

                    var line = await reader.ReadLineExAsync(cts.Token);
                    // A blank line at end of stream ends reading with a null result; blank lines
                    // mid-stream are skipped.
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        if (reader.EndOfStream)
                        {
                            Logger.Debug("Stream was closed. Let's try again!");
                            break;
                        }

                        continue;
                    }

                    // Lines that do not start with a brace are ignored.
                    if (!line.StartsWith("{"))
                        continue;

                    try
                    {
                        // Parsing the same line as three types works because System.Text.Json
                        // ignores unknown properties by default, so each type picks up only the
                        // fields it knows.
                        var transcribeProgress =
                            JsonSerializer.Deserialize(line, BackendSourceGenerationContext.Custom.TranscribeProgress);
                        if (transcribeProgress == null)
                        {
                            continue;
                        }

                        if (transcribeProgress.Duration != null && transcribeProgress.Progress != null)
                        {
                            reportedProgress = true;
                            progress?.Report(transcribeProgress);
                            // A progress line can also carry Error. It becomes an ErrorResponse
                            // with status 400, and, like every exception thrown in this try,
                            // passes through the catch below, which logs it with the line and
                            // rethrows.
                            if (!string.IsNullOrEmpty(transcribeProgress.Error))
                            {
                                var errorResponse = new ErrorResponse(transcribeProgress.Error,
                                    transcribeProgress.Message ?? transcribeProgress.Error, true, 400);

                                throw ErrorResponseToException("file-transcribe", urlWithQuery,
                                    (HttpStatusCode)errorResponse.Status!, errorResponse);
                            }

                            continue;
                        }

                        //trying to parse like ErrorResponse
                        var lineErrorResponse = JsonSerializer.Deserialize(line, BackendSourceGenerationContext.Custom.ErrorResponse);
                        // Only a line whose Status is set counts as an error; anything else falls
                        // through to the final-response parse.
                        if (lineErrorResponse != null && lineErrorResponse.Status != null)
                        {
                            throw ErrorResponseToException("file-transcribe", urlWithQuery, (HttpStatusCode)lineErrorResponse.Status,
                                lineErrorResponse);
                        }

                        //successfully parsed response
                        var transcribeResponse = JsonSerializer.Deserialize(line, BackendSourceGenerationContext.Custom.TranscribeResponse);
                        if (transcribeResponse == null)
                        {
                            continue;
                        }

                        // A final response with Error: if no progress was ever shown, any partial
                        // Text is reported first so the caller still sees it, then the error is
                        // thrown with status 400.
                        if (!string.IsNullOrEmpty(transcribeResponse.Error))
                        {
                            if (!reportedProgress && !string.IsNullOrEmpty(transcribeResponse.Text))
                            {
                                progress?.Report(new TranscribeProgress(null, null, transcribeResponse.Text));
                            }

                            var errorResponse = new ErrorResponse(transcribeResponse.Error,
                                transcribeResponse.Message ?? transcribeResponse.Error, true, 400);

                            throw ErrorResponseToException("file-transcribe", urlWithQuery,
                                (HttpStatusCode)errorResponse.Status!, errorResponse);
                        }

                        return transcribeResponse;
                    }
                    catch (UserCancelException)
                    {
                        Logger.Debug("User cancelled request");
                        throw;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Failed to deserialize response or progress for transcribe file {data}",
                            line);
                        throw;
                    }
                }
            }

            return null; //refresh file status
        }
        catch (OperationCanceledException exception)
        {
            if (userCancellationToken.IsCancellationRequested)
                throw new UserCancelException(Resources.CancelledByUser);

            throw new AppException(Resources.TranscriptionCancelledTimeout, exception);
        }
    }

    //stream
    private async Task<TranscribeResponse> TranscribeVoiceAsync(
        BalancerDto balancerDto,
        string pathToWavFile,
        TranscribeCompletionData? transcribeCompletionData,
        TimeSpan timeout,
        Action<Status> statusChanged,
        CancellationToken userCancellationToken)
    {
        // Posts the WAV as the multipart part named file, plus an ai JSON part when completion
        // data is given. Without AI data, the whole body is one TranscribeResponse. With it, the
        // reply streams JSON lines: the first valid line is the transcription, and later lines
        // only replace Completion.
        var timeStamp = Stopwatch.GetTimestamp();

        var client = CreateTranscribeVoiceClient();
        await using var fileStream = new FileStream(pathToWavFile, FileMode.Open, FileAccess.Read);
        var fileContent = new StreamContent(fileStream);


        var form = new MultipartFormDataContent
        {
            { fileContent, "file", Path.GetFileName(pathToWavFile) }
        };

        // The ai part is added only when completion data exists; that same condition selects
        // streaming mode below.
        if (transcribeCompletionData != null)
        {
            var aiData = JsonSerializer.Serialize(transcribeCompletionData, BackendSourceGenerationContext.Custom.TranscribeCompletionData);
            Logger.Trace("append ai: {data}", aiData);
            form.Add(
                new StringContent(
                    aiData,
                    Encoding.UTF8,
                    "application/json"),
                "ai");
        }

        var urlWithQuery = BuildDefaultQuery(balancerDto.Url + "/transcribe");

        if (_appOptionsManager.Transcribe.Languages.Length > 0)
        {
            // The languages query works as in UploadFileAsync, but no diarization or hash is sent
            // for voice.
            urlWithQuery = QueryHelpers.AddQueryString(urlWithQuery, "languages", string.Join(',', _appOptionsManager.Transcribe.Languages));
        }

        try
        {
            // Same two-limit timeout scheme as in UploadFileAsync.
            using var timeoutCts = new CancellationTokenSource(timeout + TimeSpan.FromSeconds(10));
            client.Timeout = timeout;


            using var cts = CancellationTokenSource.CreateLinkedTokenSource(userCancellationToken, timeoutCts.Token);
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, urlWithQuery)
            {
                Content = form
            };

            // Reads headers only when AI parts will stream, so the loop below can consume lines as
            // they arrive; otherwise the full body is buffered first.
            var completionOption = transcribeCompletionData == null
                ? HttpCompletionOption.ResponseContentRead
                : HttpCompletionOption.ResponseHeadersRead;

            using var response = await client.SendAsync(requestMessage, completionOption, cts.Token).ConfigureAwait(false);
            await EnsureIsSuccessAsync("transcribe", response, cts.Token);

            if (transcribeCompletionData == null)
            {
                var body = await response.Content.ReadAsStringAsync(cts.Token);
                try
                {
                    var data = JsonSerializer.Deserialize(body, BackendSourceGenerationContext.Custom.TranscribeResponse) ??
                               throw new AppException("Server returned null");

                    var elapsedTime = StopwatchUtils.GetElapsedTime(timeStamp);
                    Logger.Trace("Transcribe took: {took}ms with {balancerDto}", elapsedTime, balancerDto);
                    return data;
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to deserialize response for transcribe {data}", body);
                    throw;
                }
            }

            {
                await using var stream = await response.Content.ReadAsStreamAsync(cts.Token);

                using var reader = new StreamReader(stream);

                TranscribeResponse? resultTranscribeResponse = null;
                // Reads until the server closes the stream; lines that are blank or do not start
                // with a brace are skipped.
                while (!reader.EndOfStream)
                {
                    var line = await reader.ReadLineExAsync(cts.Token);

                    if (!string.IsNullOrWhiteSpace(line) && line.StartsWith("{"))
                    {
                        try
                        {
                            var data = JsonSerializer.Deserialize(line, BackendSourceGenerationContext.Custom.TranscribeResponse);
                            // A JSON null line after a result ends the read early with what was
                            // collected; before any result it is an error.
                            if (data == null)
                            {
                                if (resultTranscribeResponse != null)
                                    return resultTranscribeResponse;

                                throw new AppException("Server returned null");
                            }

                            // An error after a result keeps the transcription and drops the
                            // missing completion. An error before any result becomes an
                            // ApiErrorException with status 400.
                            if (!string.IsNullOrEmpty(data.Error))
                            {
                                Logger.Error("TranscribeCompletion part error. {error} {message}", data.Error, data.Message);
                                if (resultTranscribeResponse != null)
                                    return resultTranscribeResponse;

                                var errorResponse = new ErrorResponse(data.Error, data.Message ?? data.Error, false);
                                throw ErrorResponseToException("transcribe", urlWithQuery, HttpStatusCode.BadRequest,
                                    errorResponse);
                            }

                            var elapsedTime = StopwatchUtils.GetElapsedTime(timeStamp);
                            Logger.Trace("Next TranscribeCompletion part took: {took}ms with {balancerDto}", elapsedTime, balancerDto);
                            // On the first valid line, the status switches to AI while the
                            // completion is awaited. Example: lines {text:"hi"} then
                            // {completion:"Hi!"} return text hi with Completion Hi!.
                            if (resultTranscribeResponse == null)
                            {
                                statusChanged?.Invoke(Status.AI);
                                resultTranscribeResponse = data;
                            }
                            else if (!string.IsNullOrEmpty(data.Completion))
                            {
                                // The with-expression makes a copy that keeps the first line's
                                // other fields and replaces only Completion; empty completions
                                // leave the copy unchanged.
                                resultTranscribeResponse = resultTranscribeResponse with { Completion = data.Completion };
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Failed to deserialize response for transcribe {data}", line);
                            throw;
                        }
                    }
                }

                if (resultTranscribeResponse != null)
                    return resultTranscribeResponse;

                // The stream ended without any valid JSON line.
                throw new AppException("Server returned null");
            }
        }
        catch (OperationCanceledException exception)
        {
            if (userCancellationToken.IsCancellationRequested)
                throw new UserCancelException(Resources.CancelledByUser);

            throw new AppException(Resources.TranscriptionCancelledTimeout, exception);
        }
    }

    /// <summary>
    /// Sends one POST of the serialized request to the server's /completions on a fresh client. The
    /// caller's token carries the per-server timeout, and a JSON null body becomes an AppException.
    /// </summary>
    private async Task<CompletionResponse> CompleteAsync(
        AIServerDto serverDto,
        CompletionRequest completionRequest,
        CancellationToken cancellationToken)
    {
        var timeStamp = Stopwatch.GetTimestamp();

        var client = CreateNoPolicyClient();
        var urlWithQuery = BuildDefaultQuery(serverDto.Url + "/completions");

        var body = JsonSerializer.Serialize(completionRequest, BackendSourceGenerationContext.Custom.CompletionRequest);

        try
        {
            using var response = await client.PostAsync(urlWithQuery,
                new StringContent(body, Encoding.UTF8, "application/json"), cancellationToken).ConfigureAwait(false);
            await EnsureIsSuccessAsync("complete", response, cancellationToken);

            var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
            try
            {
                var data = JsonSerializer.Deserialize(responseBody, BackendSourceGenerationContext.Custom.CompletionResponse) ??
                           throw new AppException("Server returned null");

                var elapsedTime = StopwatchUtils.GetElapsedTime(timeStamp);
                Logger.Trace("Completion took: {took}ms with {serverDto}", elapsedTime, serverDto);
                return data;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to deserialize response for completion {data}", responseBody);
                throw;
            }
        }
        catch (TaskCanceledException)
        {
            // The timeout is rethrown as an AppException with no inner exception and no attached
            // ErrorResponse, so the outer loop blacklists this server and moves on.
            throw new AppException(Resources.CompletionCancelledTimeout);
        }
    }

    private async Task<AIModelsResponse> GetAIModelsAsync(HttpClient client, CancellationToken cancellationToken)
    {
        using var response = await client.GetAsync(VoiceHotKeyBackendBaseAddress + "/ai/models", cancellationToken);
        await EnsureIsSuccessAsync("GetAIModels", response, cancellationToken);

        // A JSON null body becomes empty model and license arrays, so callers never receive null
        // here.
        var aiModelsResponse = (await response.Content.ReadFromJsonAsync(BackendSourceGenerationContext.Custom.AIModelsResponse,
            cancellationToken: cancellationToken)) ?? new AIModelsResponse(Array.Empty<AIModelDto>(), Array.Empty<AILicenseDto>());

        return aiModelsResponse;
    }

    public Task<AIModelsResponse> GetAIModelsAsync(CancellationToken cancellationToken)
    {
        return GetAIModelsAsync(CreateApiClient(), cancellationToken);
    }

    public Task<AIModelsResponse> GetAIModelsFastAsync(CancellationToken cancellationToken)
    {
        return GetAIModelsAsync(CreateNoPolicyClient(), cancellationToken);
    }

    /// <summary>
    /// Returns on a 2xx status; otherwise it reads the body, tries to parse it as an ErrorResponse,
    /// and always throws. If parsing fails or Message is empty, the raw body becomes the message
    /// under the error UnknownError; for example, an HTML page from a 502 becomes an
    /// ApiErrorException whose message is that HTML.
    /// </summary>
    private async Task EnsureIsSuccessAsync(string action, HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
            return;

        // An empty string when the request URI is not available, so the exception still gets a URL
        // value.
        var uri = response.RequestMessage?.RequestUri?.ToString() ?? "";
        var responseString = await response.Content.ReadAsStringAsync(cancellationToken);
        ErrorResponse? errorResponse;
        try
        {
            errorResponse = JsonSerializer.Deserialize(responseString, BackendSourceGenerationContext.Custom.ErrorResponse);
        }
        catch (Exception e)
        {
            Logger.Error(e, "failed to deserialize error response for uri:{uri} code:{code} action:{action} data:{data}", uri, response.StatusCode, action,
                responseString);
            errorResponse = null;
        }

        if (string.IsNullOrEmpty(errorResponse?.Message))
            errorResponse = new ErrorResponse("UnknownError", responseString);

        throw ErrorResponseToException(action, uri, response.StatusCode, errorResponse);
    }

    /// <summary>
    /// Maps the server's Error code to an exception subtype; EvaluationEnd shares
    /// TrialEndApiException, and unknown codes, including UnknownError, get the base type. The
    /// ErrorResponse is also stored under Data["ErrorResponse"], which the failover loops read to
    /// check Stop.
    /// </summary>
    private static ApiErrorException ErrorResponseToException(string action, string url, HttpStatusCode statusCode,
        ErrorResponse error)
    {
        ApiErrorException e = error.Error switch
        {
            "UpgradePlan" => new UpgradePlanApiException(action, url, error, statusCode),
            "TrialEnd" => new TrialEndApiException(action, url, error, statusCode),
            "EvaluationEnd" => new TrialEndApiException(action, url, error, statusCode),
            "LicenseExpired" => new LicenseExpiredApiException(action, url, error, statusCode),
            "NoOnlineFarms" => new NoOnlineFarmsException(action, url, error, statusCode),
            _ => new ApiErrorException(action, url, error, statusCode),
        };

        e.Data.Add("ErrorResponse", error);

        return e;
    }

    /// <summary>
    /// Posts data serialized with the caller's JsonTypeInfo to /users/config. type becomes the
    /// query value through ToApiString, app is fixed to win, and no default query parameters are
    /// added.
    /// </summary>
    public async Task SetUserConfigAsync<TData>(HttpClient client, UserConfigType type, TData data,
        JsonTypeInfo<TData> jsonTypeInfo, CancellationToken cancellationToken = default)
    {
        var urlWithQuery = $"{VoiceHotKeyBackendBaseAddress}/users/config?type={type.ToApiString()}&app=win";

        var body = JsonSerializer.Serialize(data, jsonTypeInfo);

        using var stringContent = new StringContent(body, Encoding.UTF8, "application/json");

        using var response = await client.PostAsync(urlWithQuery, stringContent, cancellationToken);

        await EnsureIsSuccessAsync("SetUserConfig", response, cancellationToken);
    }

    /// <summary>
    /// Reads the config for the given type; a JSON null body gives null.
    /// </summary>
    public async Task<UserConfigResponse?> GetUserConfigAsync(HttpClient client,UserConfigType type, CancellationToken cancellationToken)
    {
        var urlWithQuery = $"{VoiceHotKeyBackendBaseAddress}/users/config?type={type.ToApiString()}&app=win";

        using var response = await client.GetAsync(urlWithQuery, cancellationToken);

        await EnsureIsSuccessAsync("GetUserConfig", response, cancellationToken);

        return await response.Content.ReadFromJsonAsync(BackendSourceGenerationContext.Custom.UserConfigResponse,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Client from the VoiceHotKeyBackendClient registration in the factory, with the current auth
    /// and language headers.
    /// </summary>
    public HttpClient CreateApiClient()
    {
        var httpClient = _httpClientFactory.CreateClient("VoiceHotKeyBackendClient");
        AddDefaultHeaders(httpClient);
        return httpClient;
    }

    /// <summary>
    /// name selects the factory registration; the upload, transcribe, transcribe-file and report
    /// clients all use this path under their own names.
    /// </summary>
    public HttpClient CreateNoPolicyClient(string name = "NoPolicyClient")
    {
        var httpClient = _httpClientFactory.CreateClient(name);
        AddDefaultHeaders(httpClient);
        return httpClient;
    }

    /// <summary>
    /// Reads the account options synchronously. With no stored token, no Authorization header is
    /// set. Accept-Language is cleared first so exactly one culture entry, or none for a blank
    /// culture, ends up on the client.
    /// </summary>
    private void AddDefaultHeaders(HttpClient httpClient)
    {
        var accountOptions = _appOptionsManager.AccountOptions.Load();
        if (!string.IsNullOrEmpty(accountOptions.Token))
        {
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accountOptions.Token);
        }

        httpClient.DefaultRequestHeaders.AcceptLanguage.Clear();
        var cultureName = UIOptions.Instance.CultureName;
        if (!string.IsNullOrWhiteSpace(cultureName))
        {
            httpClient.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(cultureName));
        }
    }

    public HttpClient CreateUploadClient()
    {
        return CreateNoPolicyClient("UploadClient");
    }

    public HttpClient CreateTranscribeVoiceClient()
    {
        return CreateNoPolicyClient("TranscribeClient");
    }

    public HttpClient CreateTranscribeFileClient()
    {
        return CreateNoPolicyClient("TranscribeFileClient");
    }

    /// <summary>
    /// Health check that is true only when a success status comes with a JSON body whose Pong
    /// equals pong. Non-success statuses, odd bodies, parse failures and network errors are all
    /// logged as warnings and give false. No cancellation token is passed, so only the client's own
    /// timeout bounds the request.
    /// </summary>
    public async Task<bool> PingBalancerAsync(BalancerDto dto)
    {
        try
        {
            var httpClient = CreateNoPolicyClient();
            var url = dto.Url + "/ping";
            url = BuildQuery(url);
            using var response = await httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // Reading the error body is best effort; if reading fails, the warning is logged
                // with an empty details value.
                var errorBody = string.Empty;
                try
                {
                    errorBody = await response.Content.ReadAsStringAsync();
                }
                catch
                {
                    // ignored
                }

                Logger.Warn("Ping failed for balancer {name} {url}: {details}", dto.Name, dto.Url, errorBody);
                return false;
            }

            var pongResponse = await response.Content.ReadAsStringAsync();
            try
            {
                var data = JsonSerializer.Deserialize(pongResponse, BackendSourceGenerationContext.Custom.PingResponse);
                if (data?.Pong != "pong")
                {
                    Logger.Warn("Ping failed for balancer. incorrect response {name} {url}: {details}", dto.Name, dto.Url, pongResponse);
                    return false;
                }

                Logger.Trace("Ping success for balancer {name} {url}", dto.Name, dto.Url);
                return true;
            }
            catch
            {
                Logger.Warn("Ping success for balancer, but failed to deserialize response {name} {url}: {response}", dto.Name, dto.Url, pongResponse);
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Ping request failed {name} {url}", dto.Name, dto.Url);
            return false;
        }
    }

    /// <summary>
    /// Same check and outcomes as PingBalancerAsync, logged under AI server wording.
    /// </summary>
    public async Task<bool> PingAIServerAsync(AIServerDto dto)
    {
        try
        {
            var httpClient = CreateNoPolicyClient();
            var url = dto.Url + "/ping";
            url = BuildQuery(url);
            using var response = await httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                var errorBody = string.Empty;
                try
                {
                    errorBody = await response.Content.ReadAsStringAsync();
                }
                catch
                {
                    // ignored
                }

                Logger.Warn("Ping failed for AI server {name} {url}: {details}", dto.Name, dto.Url, errorBody);
                return false;
            }

            var pongResponse = await response.Content.ReadAsStringAsync();
            try
            {
                var data = JsonSerializer.Deserialize(pongResponse, BackendSourceGenerationContext.Custom.PingResponse);
                if (data?.Pong != "pong")
                {
                    Logger.Warn("Ping failed for AI server. incorrect response {name} {url}: {details}", dto.Name, dto.Url, pongResponse);
                    return false;
                }

                Logger.Trace("Ping success for AI server {name} {url}", dto.Name, dto.Url);
                return true;
            }
            catch
            {
                Logger.Warn("Ping success for AI server, but failed to deserialize response {name} {url}: {response}", dto.Name, dto.Url, pongResponse);
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Ping request failed {name} {url}", dto.Name, dto.Url);
            return false;
        }
    }

    /// <summary>
    /// Makes sure a token exists, then posts a multipart form: a data part holding the report data
    /// as JSON, plus one part per file. Each file part's field name is the file name without
    /// extension; for example, log.txt goes under field log with file name log.txt.
    /// </summary>
    public async Task SendReportAsync(ProblemReport report, CancellationToken cancellationToken = default)
    {
        await EnsureHasTokenAsync();

        var client = CreateNoPolicyClient("SendReport");

        var url = VoiceHotKeyBackendBaseAddress + "/users/report?app=win";
        url = BuildDefaultQuery(url);

        var form = new MultipartFormDataContent();

        var dataContent = new StringContent(
            JsonSerializer.Serialize(report.Data, BackendSourceGenerationContext.Custom.ProblemReportData),
            Encoding.UTF8,
            "application/json");
        // Sent as data.json under the field data, ahead of the file parts.
        form.Add(dataContent, "data", "data.json");

        foreach (var problemReportFile in report.Files)
        {
            var fileContent = new ByteArrayContent(problemReportFile.Data);
            form.Add(fileContent, Path.GetFileNameWithoutExtension(problemReportFile.Name),
                problemReportFile.Name);
        }

        using var response = await client.PostAsync(url, form, cancellationToken);

        await EnsureIsSuccessAsync("SendReport", response, cancellationToken);
    }
}
