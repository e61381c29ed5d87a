/*
 * Drives the AI tab through its view model inside a shown window. It adds two prompts and moves
 * the second one above the first. It then checks the order in the stored AI options and the custom
 * actions that AIActionsProvider serves from the root services. Commands run only after IsBusy
 * drops, once the tab has finished its own work.
 */
using Xunit;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.UI.ActionSelection;
using VoiceHotKey.UI.AI;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.Tests;

public class AITabTests
{
    [AvaloniaFact]
    public async Task AddedPromptIsSavedInItsOrder()
    {
        using var services = TestServices.Build();
        using var scope = services.CreateScope();
        var viewModel = scope.ServiceProvider.GetRequiredService<MainViewModel>().AITabViewModel;
        new Window { Content = new AITabView { DataContext = viewModel } }.Show();
        await TabTestHelpers.WaitUntilAsync(() => !viewModel.IsBusy);

        viewModel.AddCommand.Execute().Subscribe();
        var first = viewModel.Items.Last();
        first.Title = "Summary";
        first.Prompt = "Summarize the text";
        viewModel.AddCommand.Execute().Subscribe();
        viewModel.Items.Last().Title = "Bullets";
        // Moving the last item to the first item's index puts Bullets directly before Summary.
        // Only the last two stored names are compared, since other items may come before them.
        viewModel.Move(viewModel.Items.Last(), viewModel.Items.IndexOf(first));

        var saved = scope.ServiceProvider.GetRequiredService<IAppOptionsManager>().AI.Load().Items.Select(x => x.Name).ToArray();
        Assert.Equal(["Bullets", "Summary"], saved[^2..]);
        var custom = services.GetRequiredService<AIActionsProvider>().GetCustom();
        Assert.Contains(custom, x => x.Item.Name == "Summary" && x.Item.Prompt == "Summarize the text");
    }
}
