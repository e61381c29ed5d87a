/*
 * Sends a problem report through the About tab to the local backend started by BackendStandIn. A
 * first send without a phone only sets a status asking for one. The second send, with a phone,
 * reaches the backend, whose stored JSON is then read back from disk.
 */
using Xunit;
using Avalonia.Headless.XUnit;
using System.Reactive.Linq;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.Lang;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.Tests;

public class AboutTests
{
    [AvaloniaFact]
    public async Task ProblemReportReachesTheBackend()
    {
        await using var backend = await BackendStandIn.StartAsync();
        using var services = TestServices.Build();
        using var scope = services.CreateScope();
        var viewModel = scope.ServiceProvider.GetRequiredService<MainViewModel>().AboutViewModel;
        // The GUID makes the text unique, so the Single lookup over every data.json under the temp
        // folder matches only this run's report.
        var text = "The microphone stops " + Guid.NewGuid();

        viewModel.ReportText = text;
        await viewModel.SendReportCommand.Execute();
        Assert.Equal(Resources.PleaseSpecifyReportPhone, viewModel.ReportStatus);

        viewModel.ReportPhone = "+49 30 1234567";
        await viewModel.SendReportCommand.Execute();

        Assert.Equal(Resources.ReportWasSent, viewModel.ReportStatus);
        // The stand-in keeps each report under its data folder in the test run's temp folder.
        var report = Directory.GetFiles(Path.GetTempPath(), "data.json", SearchOption.AllDirectories)
            .Select(x => JsonNode.Parse(File.ReadAllText(x))!)
            .Single(x => (string?)x["text"] == text);
        Assert.Equal("+49 30 1234567", (string?)report["phone"]);
    }
}
