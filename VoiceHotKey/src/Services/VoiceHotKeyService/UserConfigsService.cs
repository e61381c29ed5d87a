/*
 * Keeps three kinds of user settings (AI prompts, substitutions and hotkeys) in step between the
 * local option stores and the backend. After a successful sign-in it pulls each kind from the
 * backend, overwrites the local items and signals the store as changed, raising PreviewReloaded
 * before and Reloaded after each pull. In the other direction, when a store raises LongChanged
 * while the user is signed in, the current items are pushed to the backend without waiting, and
 * failures are only logged. Nothing is wired up until Setup is called, and PreLoadTask lets
 * callers await the latest round of pulls.
 */
using NLog;
using VoiceHotKey.Core;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Services.VoiceHotKeyService;

internal class UserConfigsService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly VoiceHotKeyBackendClient _backendClient;
    private readonly IAppOptionsManager _appOptionsManager;
    private readonly IAccountService _accountService;
    /// <summary>
    /// Starts as a completed task, so awaiting it before any sign-in returns at once. Each
    /// successful sign-in replaces it with the combined task of the three pulls.
    /// </summary>
    public Task PreLoadTask { get; private set; } = Task.CompletedTask;

    public UserConfigsService(VoiceHotKeyBackendClient backendClient, IAppOptionsManager appOptionsManager, IAccountService accountService)
    {
        _backendClient = backendClient;
        _appOptionsManager = appOptionsManager;
        _accountService = accountService;
    }

    /// <summary>
    /// The constructor subscribes to nothing, so neither the pull after sign-in nor the push on
    /// local edits happens until this runs.
    /// </summary>
    public void Setup()
    {
        _appOptionsManager.AI.LongChanged += AIOnLongChanged;
        _appOptionsManager.Substitutions.LongChanged += SubstitutionsOnLongChanged;
        _appOptionsManager.HotKeys.LongChanged += HotKeysOnLongChanged;
        _accountService.AuthCompleted += AccountServiceOnAuthCompleted;
    }

    /// <summary>
    /// A failed sign-in returns here and leaves PreLoadTask as it was. The three pulls start
    /// concurrently and are not awaited; each gets a continuation that only logs a fault, so an
    /// exception thrown from LoadAsync is observed rather than lost.
    /// </summary>
    private void AccountServiceOnAuthCompleted(object? sender, AuthResult e)
    {
        if (!e.IsSuccess)
            return;

        var preLoadAIPromptsTask = PreLoadAIPromptsAsync();
        preLoadAIPromptsTask.ContinueWith(
            x =>
            {
                if (x.Exception != null)
                    Logger.Error(x.Exception, "failed to PreLoadAIPromptsAsync");
            });
        var preLoadSubstitutionsTask = PreLoadSubstitutionsAsync();
        preLoadSubstitutionsTask.ContinueWith(
            x =>
            {
                if (x.Exception != null)
                    Logger.Error(x.Exception, "failed to PreLoadSubstitutionsAsync");
            });
        var preLoadHotKeysTask = PreLoadHotKeysAsync();
        preLoadHotKeysTask.ContinueWith(
            x =>
            {
                if (x.Exception != null)
                    Logger.Error(x.Exception, "failed to PreLoadHotKeysAsync");
            });

        PreLoadTask = Task.WhenAll(preLoadAIPromptsTask, preLoadSubstitutionsTask, preLoadHotKeysTask);
    }

    /// <summary>
    /// Reloaded is raised in finally, so a listener that reacted to PreviewReloaded always gets its
    /// matching Reloaded, even when loading the options throws. A null result (no stored config,
    /// empty items, or an error already logged) leaves the local options untouched, but both events
    /// still fire.
    /// </summary>
    private async Task PreLoadAIPromptsAsync()
    {
        PreviewReloaded?.Invoke(this, UserConfigType.AIPrompts);

        try
        {
            var userConfigAIPrompts = await GetAIPromptsAsync();
            if (userConfigAIPrompts is not null)
            {
                var options = await _appOptionsManager.AI.LoadAsync();
                // The backend array is assigned as is here, while substitutions and hotkeys are
                // copied with ToList.
                options.Items = userConfigAIPrompts.Items;

                _appOptionsManager.AI.Changed();
            }
        }
        finally
        {
            Reloaded?.Invoke(this, UserConfigType.AIPrompts);
        }
    }

    private async Task PreLoadSubstitutionsAsync()
    {
        PreviewReloaded?.Invoke(this, UserConfigType.Substitutions);

        try
        {
            var userConfigSubstitutions = await GetSubstitutionsAsync();
            if (userConfigSubstitutions is not null)
            {
                var options = await _appOptionsManager.Substitutions.LoadAsync();
                options.Items = userConfigSubstitutions.Items.ToList();

                _appOptionsManager.Substitutions.Changed();
            }
        }
        finally
        {
            Reloaded?.Invoke(this, UserConfigType.Substitutions);
        }
    }

    private async Task PreLoadHotKeysAsync()
    {
        PreviewReloaded?.Invoke(this, UserConfigType.HotKeys);

        try
        {
            var userConfigHotKeys = await GetHotKeysAsync();
            if (userConfigHotKeys is not null)
            {
                var options = await _appOptionsManager.HotKeys.LoadAsync();
                options.Items = userConfigHotKeys.Items.ToList();

                _appOptionsManager.HotKeys.Changed();
            }
        }
        finally
        {
            Reloaded?.Invoke(this, UserConfigType.HotKeys);
        }
    }

    /// <summary>
    /// Edits made while signed out are skipped, and nothing in this class sends them later.
    /// </summary>
    private void SubstitutionsOnLongChanged(object? sender, SubstitutionOptions e)
    {
        if (!_accountService.IsAuthed)
            return;

        var userConfigSubstitutions = new UserConfigSubstitutions(e.Items.ToArray());
        // A new API client is created for each push; the call is fire-and-forget and its
        // continuation only logs a fault.
        _backendClient.SetUserConfigAsync(_backendClient.CreateApiClient(), UserConfigType.Substitutions, userConfigSubstitutions, BackendSourceGenerationContext.Custom.UserConfigSubstitutions)
            .ContinueWith(x =>
            {
                if (x.Exception != null)
                    Logger.Error(x.Exception, "failed to SetUserConfig Substitutions");
            });
    }

    private void HotKeysOnLongChanged(object? sender, HotKeysOptions e)
    {
        if (!_accountService.IsAuthed)
            return;

        var userConfigHotKeys = new UserConfigHotKeys(e.Items.ToArray());
        _backendClient.SetUserConfigAsync(_backendClient.CreateApiClient(), UserConfigType.HotKeys, userConfigHotKeys, BackendSourceGenerationContext.Custom.UserConfigHotKeys)
            .ContinueWith(x =>
            {
                if (x.Exception != null)
                    Logger.Error(x.Exception, "failed to SetUserConfig HotKeys");
            });
    }

    /// <summary>
    /// Unlike the other two handlers, the options' Items is passed straight into the DTO without
    /// ToArray.
    /// </summary>
    private void AIOnLongChanged(object? sender, AIOptions e)
    {
        if (!_accountService.IsAuthed)
            return;

        var userConfigAIPrompts = new UserConfigAIPrompts(e.Items);
        _backendClient.SetUserConfigAsync(_backendClient.CreateApiClient(), UserConfigType.AIPrompts, userConfigAIPrompts, BackendSourceGenerationContext.Custom.UserConfigAIPrompts)
            .ContinueWith(x =>
            {
                if (x.Exception != null)
                    Logger.Error(x.Exception, "failed to SetUserConfig AIPrompts");
            });
    }

    public event EventHandler<UserConfigType>? PreviewReloaded;
    public event EventHandler<UserConfigType>? Reloaded;

    /// <summary>
    /// Returns null when the backend reports no config, when mapping yields null or an empty array,
    /// or on any exception, which is logged, including a cancellation. Otherwise it fills in
    /// missing ids before returning.
    /// </summary>
    public async Task<UserConfigAIPrompts?> GetAIPromptsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var userConfigResponse = await _backendClient.GetUserConfigAsync(_backendClient.CreateApiClient(), UserConfigType.AIPrompts, cancellationToken);
            if (!userConfigResponse.Has)
                return null;

            var userConfigAIPrompts = userConfigResponse.Map(BackendSourceGenerationContext.Custom.UserConfigAIPrompts);
            if (userConfigAIPrompts?.Items is { Length: > 0 })
            {
                for (var i = 0; i < userConfigAIPrompts.Items.Length; i++)
                {
                    // Records are immutable, so an item without an id is replaced in the array by
                    // a copy with a new id. For example, items [{Id=""}, {Id="a"}] come back with
                    // the first item given NewId() and the second unchanged.
                    if (string.IsNullOrEmpty(userConfigAIPrompts.Items[i].Id))
                        userConfigAIPrompts.Items[i] = userConfigAIPrompts.Items[i] with { Id = AIItemDto.NewId() };
                }

                return userConfigAIPrompts;
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "failed to GetAIPromptsAsync");
        }

        return null;
    }

    /// <summary>
    /// This follows the same null rules as GetAIPromptsAsync, but item ids are not checked.
    /// </summary>
    public async Task<UserConfigSubstitutions?> GetSubstitutionsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var userConfigResponse = await _backendClient.GetUserConfigAsync(_backendClient.CreateApiClient(), UserConfigType.Substitutions, cancellationToken);
            if (!userConfigResponse.Has)
                return null;

            var userConfigSubstitutions = userConfigResponse.Map(BackendSourceGenerationContext.Custom.UserConfigSubstitutions);
            if (userConfigSubstitutions?.Items is { Length: > 0 })
                return userConfigSubstitutions;
        }
        catch (Exception e)
        {
            Logger.Error(e, "failed to GetSubstitutionsAsync");
        }

        return null;
    }

    public async Task<UserConfigHotKeys?> GetHotKeysAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var userConfigResponse = await _backendClient.GetUserConfigAsync(_backendClient.CreateApiClient(), UserConfigType.HotKeys, cancellationToken);
            if (!userConfigResponse.Has)
                return null;

            var userConfigHotKeys = userConfigResponse.Map(BackendSourceGenerationContext.Custom.UserConfigHotKeys);
            if (userConfigHotKeys?.Items is { Length: > 0 })
                return userConfigHotKeys;
        }
        catch (Exception e)
        {
            Logger.Error(e, "failed to GetHotKeysAsync");
        }

        return null;
    }
}
