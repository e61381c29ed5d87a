/*
 * Tests ActionSelectorViewModel against the local backend from BackendStandIn. One test picks an
 * action with the Enter key in a shown ActionSelectorView and expects the completion as the final
 * text. The other makes the backend refuse the request and checks that the selector stays open,
 * drops its busy flag and can undo. Both tests build the view model through NewViewModel from the
 * same service collection, starting from the text "good morning" in English.
 */
using Xunit;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.UI.ActionSelection;

namespace VoiceHotKey.Tests;

/// <summary>
/// The selector is opened as ActionSelectorMiddleware opens it once its licence check has passed;
/// the stand-in grants no licence, so the test starts behind that check.
/// </summary>
public class ActionSelectorTests
{
    [AvaloniaFact]
    public async Task ChosenActionGivesTheCompletionAsTextToPaste()
    {
        await using var backend = await BackendStandIn.StartAsync();
        using var services = TestServices.Build();
        var options = services.GetRequiredService<IAppOptionsManager>();
        // With translate_de stored as the last prompt, pressing Enter ends in the de translation,
        // as the expected "[de] good morning" shows.
        options.AI.Load().TranslateLanguages = ["de", "fr"];
        options.AI.Load().LastPromptId = "translate_de";
        // App.ServiceProvider is global, so it points at this test's services only for the run and
        // is put back in finally.
        var previous = App.ServiceProvider;
        App.ServiceProvider = services;
        try
        {
        var viewModel = NewViewModel(services, "good morning");
        var view = new ActionSelectorView { DataContext = viewModel };
        var closed = false;
        view.Closed += (_, _) => closed = true;
        view.Show();
        await TabTestHelpers.WaitUntilAsync(() => view.IsLoaded);

        view.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        await TabTestHelpers.WaitUntilAsync(() => closed);

        Assert.Null(viewModel.Error);
        Assert.False(viewModel.IsBusy);
        Assert.Equal("[de] good morning", viewModel.FinalText);
        }
        finally
        {
            App.ServiceProvider = previous;
        }
    }

    [AvaloniaFact]
    public async Task RefusedActionClearsBusyAndKeepsTheSelectorOpen()
    {
        var backend = await BackendStandIn.StartAsync();
        using var services = TestServices.Build();
        // A token must exist first, because RefuseAsync makes the backend refuse the requests made
        // with a given token.
        await services.GetRequiredService<VoiceHotKeyBackendClient>().EnsureHasTokenAsync();
        var token = services.GetRequiredService<IAppOptionsManager>().AccountOptions.Load().Token!;
        await backend.RefuseAsync(token, "UpgradePlan");
        try
        {
            var viewModel = NewViewModel(services, "good morning");
            var action = viewModel.Rows.SelectMany(x => x.Items).First(x => x.ResolveId() == "fix_grammar");
            var closed = false;

            // IsBusy is already true when this call returns, so the request is still running. The
            // callback records a close, which must not happen when the backend refuses.
            viewModel.ActivateAction(action, true, () => closed = true);

            Assert.True(viewModel.IsBusy);
            await TabTestHelpers.WaitUntilAsync(() => viewModel.Error != null);
            Assert.False(viewModel.IsBusy);
            Assert.False(closed);
            viewModel.Undo();
            Assert.Equal("good morning", viewModel.FinalText);
        }
        finally
        {
            // Passing null lifts the refusal, so later requests with this token are answered
            // again.
            await backend.RefuseAsync(token, null);
        }
    }

    /// <summary>
    /// FinalText is the text the actions work on and the text that Undo returns to; TextLang gives
    /// its language.
    /// </summary>
    private static ActionSelectorViewModel NewViewModel(IServiceProvider services, string text) =>
        new(services.GetRequiredService<AIActionsProvider>(), services.GetRequiredService<IAppOptionsManager>(),
            services.GetRequiredService<AIServersManager>(), services.GetRequiredService<AIModelsManager>(),
            services.GetRequiredService<VoiceHotKeyBackendClient>())
        {
            FinalText = text,
            TextLang = "en",
        };
}
