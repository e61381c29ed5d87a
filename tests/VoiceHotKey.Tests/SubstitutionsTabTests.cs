/*
 * Shows the substitutions editor view on a view model from the test services. It edits the
 * editor's last, blank rule and checks that the test output follows each edit and the rule's
 * removal.
 */
using Xunit;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.UI.Settings.Fragments;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.Tests;

public class SubstitutionsTabTests
{
    [AvaloniaFact]
    public async Task EditedRuleChangesTestOutput()
    {
        using var services = TestServices.Build();
        using var scope = services.CreateScope();
        var viewModel = scope.ServiceProvider.GetRequiredService<MainViewModel>().SubstitutionsEditorViewModel;
        new Window { Content = new SubstitutionsEditorView { DataContext = viewModel } }.Show();
        // Waits for the rules to finish loading before touching them.
        await TabTestHelpers.WaitUntilAsync(() => !viewModel.IsBusy && viewModel.Items.Count > 0);
        viewModel.TestInput = "see you tomorrow";

        // The last row is the blank one. After it is filled, a new blank row takes its place at
        // the end.
        var rule = viewModel.Items.Last();
        rule.Match = "tomorrow";
        rule.Replace = "later";

        Assert.Equal("see you later", viewModel.TestOutput);
        Assert.True(viewModel.Items.Last().IsEmpty);

        // Execute returns an observable; subscribing runs the removal.
        viewModel.RemoveCommand.Execute(rule).Subscribe();

        Assert.Equal("see you tomorrow", viewModel.TestOutput);
    }
}
