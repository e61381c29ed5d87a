/*
 * Runs the real VoiceHotKeyBackendClient, account service, config sync and balancer manager
 * against the local backend from BackendStandIn, each test in a FreshConfigFolder. The WAV files
 * are generated as pure tones, so the backend's texts, which report duration and loudness, can be
 * asserted exactly. Sign-in uses the code that the backend exposes through CodeFor. Licence
 * refusals and offline farms are switched on per test and switched back afterwards.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.Core;
using VoiceHotKey.Exceptions;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;
using Xunit;

namespace VoiceHotKey.Tests;

/// <summary>
/// The real VoiceHotKeyBackendClient and its managers against the backend stand-in.
/// </summary>
public class BackendTests
{
    /// <summary>
    /// Time limit passed to every TranscribeAsync and CompleteAsync call in these tests.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Collects the progress reports. Report locks the list because reports may arrive on threads
    /// other than the test's.
    /// </summary>
    private sealed class Recorder<T> : IProgress<T>
    {
        public List<T> Items { get; } = new();
        public void Report(T value) { lock (Items) Items.Add(value); }
    }

    /// <summary>A mono 16-bit WAV of a 440 Hz tone.</summary>
    private static string Wav(double seconds, double amplitude)
    {
        // The header written below is the standard 44-byte PCM WAV header. The RIFF size is 36
        // plus the data bytes, the byte rate is rate times 2, and the block align is 2 for mono
        // 16-bit. For 1.5 seconds, samples is 24000 and the data chunk holds 48000 bytes.
        const int rate = 16000;
        var samples = (int)(seconds * rate);
        var path = Path.Combine(Directory.CreateTempSubdirectory("vhk-wav-").FullName, "rec.wav");
        using var w = new BinaryWriter(File.Create(path));
        w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(samples * 2);
        for (var i = 0; i < samples; i++)
            w.Write((short)(amplitude * short.MaxValue * Math.Sin(2 * Math.PI * 440 * i / rate)));
        return path;
    }

    /// <summary>
    /// Signs in with the code, then waits for the config downloads it starts (the answered wait may start a second).
    /// </summary>
    private static async Task SignInAsync(IAccountService account, BackendStandIn standIn, UserConfigsService configs, string email)
    {
        var request = await account.AuthRequestAsync(email);
        await account.SubmitCodeRequestAsync(request.Uuid, standIn.CodeFor(email)!);
        // After each wait the loop pauses 500 ms and compares PreLoadTask again. If a new download
        // started meanwhile, it waits for that one too, and it returns only once the task has
        // stayed the same.
        for (var loads = configs.PreLoadTask; ; loads = configs.PreLoadTask)
        {
            await loads;
            await Task.Delay(500);
            if (loads == configs.PreLoadTask)
                return;
        }
    }

    [AvaloniaFact]
    public async Task Voice_transcription_returns_the_text_computed_from_the_wav()
    {
        using var config = new FreshConfigFolder();
        var standIn = await BackendStandIn.StartAsync();
        await using var services = TestServices.Build();
        var client = services.GetRequiredService<VoiceHotKeyBackendClient>();
        var balancers = services.GetRequiredService<BalancersManager>();
        // The plain transcription is expected to report de, the first of these languages.
        services.GetRequiredService<IAppOptionsManager>().Transcribe.Languages = ["de", "en"];
        var wav = Wav(1.5, 0.5); // RMS 0.354: -9 dB

        var plain = await client.TranscribeAsync(balancers, wav, null, TranscribeRequestOptions.Default, null, null, Timeout, status => { }, default);
        // TranscribeCompletionData asks for a translate completion into fr on the same request; it
        // comes back as Completion beside the text.
        var withAI = await client.TranscribeAsync(balancers, wav, new TranscribeCompletionData("en", null, "translate", "fr", null),
            TranscribeRequestOptions.Default, null, null, Timeout, status => { }, default);

        Assert.Equal(("1.50 seconds of sound at -9 dB", "de"), (plain.Text, plain.Language));
        Assert.Equal("[fr] 1.50 seconds of sound at -9 dB", withAI.Completion);
    }

    [AvaloniaFact]
    public async Task File_transcription_reports_progress_and_its_final_text()
    {
        using var config = new FreshConfigFolder();
        var standIn = await BackendStandIn.StartAsync();
        await using var services = TestServices.Build();
        var client = services.GetRequiredService<VoiceHotKeyBackendClient>();
        var uploads = new Recorder<UploadProgress>();
        var progress = new Recorder<TranscribeProgress>();

        // At 3.2 s and 16000 samples a second, the WAV holds 102400 data bytes plus its 44-byte
        // header. That is why the last upload report is expected to be complete and above 100000
        // bytes.
        var result = await client.TranscribeAsync(services.GetRequiredService<BalancersManager>(), Wav(3.2, 0.25), null,
            new TranscribeRequestOptions(false, true), uploads, progress, Timeout, status => { }, default);

        // Only reports with a Duration carry a text line. 3.2 s gives lines for 0-1, 1-2 and 2-3 s
        // and one for the last 0.2 s, so four in all.
        var lines = progress.Items.Where(x => x.Duration != null).ToList();
        Assert.Equal(4, lines.Count); // one line a second of audio
        Assert.All(lines, x => Assert.Equal(TimeSpan.FromSeconds(3.2), x.Duration));
        Assert.Equal(TimeSpan.FromSeconds(3.2), lines[^1].Progress);
        Assert.StartsWith("0-1 s: sound at -15 dB. 1-2 s:", result.Text);
        // The final text is the lines' texts joined in order and trimmed.
        Assert.Equal(string.Concat(lines.Select(x => x.ProgressText)).Trim(), result.Text);
        Assert.Contains(uploads.Items, x => x.Uploaded == x.Total && x.Total > 100_000);
    }

    [AvaloniaFact]
    public async Task Email_sign_in_refuses_a_wrong_code_and_signs_in_with_the_right_one()
    {
        using var config = new FreshConfigFolder();
        var standIn = await BackendStandIn.StartAsync();
        await using var services = TestServices.Build();
        var account = services.GetRequiredService<IAccountService>();
        var email = $"{Guid.NewGuid():N}@example.test";

        var request = await account.AuthRequestAsync(email);
        var code = standIn.CodeFor(email)!;
        // The wrong code is "000000" unless that is the real one, in which case "000001" is sent,
        // so it always differs from the right code.
        var wrong = await Assert.ThrowsAsync<ApiErrorException>(() => account.SubmitCodeRequestAsync(request.Uuid, code == "000000" ? "000001" : "000000"));
        Assert.Equal("WrongCode", wrong.ErrorResponse.Error);
        Assert.False(account.IsAuthed);

        var user = await account.SubmitCodeRequestAsync(request.Uuid, code);

        Assert.Equal(email, user.User.Email);
        Assert.True(account.IsAuthed);
        // No licence comes back, because this backend grants none.
        Assert.Null(user.License);
    }

    [AvaloniaFact]
    public async Task After_sign_in_stored_configs_are_downloaded_and_a_local_change_is_uploaded()
    {
        using var config = new FreshConfigFolder();
        var standIn = await BackendStandIn.StartAsync();
        await using var services = TestServices.Build();
        var account = services.GetRequiredService<IAccountService>();
        var client = services.GetRequiredService<VoiceHotKeyBackendClient>();
        var configs = services.GetRequiredService<UserConfigsService>();
        var substitutions = services.GetRequiredService<IAppOptionsManager>().Substitutions;
        var email = $"{Guid.NewGuid():N}@example.test";
        // Stored by the same account elsewhere, then this device signs in (again).
        await SignInAsync(account, standIn, configs, email);
        // The substitution is stored on the server and the local list is then cleared. Only the
        // download on the second sign-in can bring it back.
        await client.SetUserConfigAsync(client.CreateApiClient(), UserConfigType.Substitutions,
            new UserConfigSubstitutions([new SubstitutionPair("teh", "the")]), BackendSourceGenerationContext.Custom.UserConfigSubstitutions);
        substitutions.Load().Items.Clear();

        await SignInAsync(account, standIn, configs, email);
        Assert.Equal(new[] { new SubstitutionPair("teh", "the") }, substitutions.Load().Items);

        substitutions.Load().Items.Add(new SubstitutionPair("recieve", "receive"));
        // Changed() signals the edit so that it gets uploaded. The loop then polls the server up
        // to 100 times, 100 ms apart (about 10 s), until both pairs are stored.
        substitutions.Changed();
        UserConfigSubstitutions? stored = null;
        for (var i = 0; i < 100 && stored?.Items.Length != 2; i++, await Task.Delay(100))
            stored = await configs.GetSubstitutionsAsync();
        Assert.Equal(new[] { new SubstitutionPair("teh", "the"), new SubstitutionPair("recieve", "receive") }, stored!.Items);
    }

    [AvaloniaFact]
    public async Task Each_error_word_maps_to_its_exception()
    {
        using var config = new FreshConfigFolder();
        var standIn = await BackendStandIn.StartAsync();
        await using var services = TestServices.Build();
        var client = services.GetRequiredService<VoiceHotKeyBackendClient>();
        var servers = services.GetRequiredService<AIServersManager>();
        var request = new CompletionRequest("hello  i am here", "en", "en", null, "fix_grammar", null, null);
        // After this first request the account options hold a token, which is read next and used
        // to make the backend refuse.
        Assert.Equal("Hello I am here.", (await client.CompleteAsync(servers, request, Timeout)).Completion);
        var token = services.GetRequiredService<IAppOptionsManager>().AccountOptions.Load().Token!;

        // EvaluationEnd is expected to give TrialEndApiException, like TrialEnd. ThrowsAnyAsync
        // accepts any subclass of LicenseApiException, so the exact type is compared afterwards.
        foreach (var (word, type) in new[]
                 {
                     ("UpgradePlan", typeof(UpgradePlanApiException)), ("TrialEnd", typeof(TrialEndApiException)),
                     ("EvaluationEnd", typeof(TrialEndApiException)), ("LicenseExpired", typeof(LicenseExpiredApiException)),
                 })
        {
            await standIn.RefuseAsync(token, word);
            var licence = await Assert.ThrowsAnyAsync<LicenseApiException>(() => client.CompleteAsync(servers, request, Timeout));
            Assert.Equal((type, word), (licence.GetType(), licence.ErrorResponse.Error));
        }

        // The refusal is lifted before the farms case, so that failure cannot be a licence error.
        await standIn.RefuseAsync(token, null);
        await standIn.SetFarmsOnlineAsync(false);
        try
        {
            // Not a licence error: the server is left and the next one tried; here there is none.
            var farms = await Assert.ThrowsAsync<AppException>(() => client.CompleteAsync(servers, request, Timeout));
            Assert.IsType<NoOnlineFarmsException>(farms.InnerException);
        }
        finally
        {
            await standIn.SetFarmsOnlineAsync(true);
        }

        // An unknown prompt id is neither a licence nor a farms error. It arrives wrapped in
        // AppException, and the backend's error word is kept in the inner ApiErrorException.
        var other = await Assert.ThrowsAsync<AppException>(() => client.CompleteAsync(servers, request with { PromptId = "no_such_prompt" }, Timeout));
        Assert.Equal("UnknownPrompt", Assert.IsType<ApiErrorException>(other.InnerException).ErrorResponse.Error);
    }

    [AvaloniaFact]
    public async Task A_failing_balancer_is_blacklisted_and_the_next_one_answers()
    {
        using var config = new FreshConfigFolder();
        var standIn = await BackendStandIn.StartAsync();
        await using var services = TestServices.Build();
        var client = services.GetRequiredService<VoiceHotKeyBackendClient>();
        var balancers = services.GetRequiredService<BalancersManager>();
        await balancers.RefreshAsync(); // the next refresh waits five minutes
        // The failing balancer points at the backend's /offline path and is listed first, so the
        // transcription must move on to the working one.
        var failing = new BalancerDto("failing", Guid.NewGuid(), standIn.Url + "/offline");
        var working = new BalancerDto("working", Guid.NewGuid(), standIn.Url);
        services.GetRequiredService<IAppOptionsManager>().Balancers.Load().Items = [failing, working];
        // Auto refresh starts only after the list is replaced, and the refresh above pushes the
        // next one away, so the list stays as set during the test.
        balancers.SetupAutoRefresh();

        var result = await client.TranscribeAsync(balancers, Wav(1, 0.5), null, TranscribeRequestOptions.Default, null, null, Timeout, status => { }, default);

        Assert.Equal("1.00 seconds of sound at -9 dB", result.Text);
        // After the failure the working balancer is the default, and a lookup limited to the
        // failing one finds nothing.
        Assert.Equal(working, balancers.GetOrDefault());
        Assert.Null(balancers.GetOrDefault(x => x == failing));
    }
}
