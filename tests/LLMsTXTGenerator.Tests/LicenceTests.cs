/*
 * Checks how TestDataPlugin decides licence status against the licence server that StoreHost
 * starts: trial dates, refusal messages and the status for an unreachable server. Every instance
 * is built from one shared service scope, so a later instance reads the settings that earlier ones
 * or the test itself wrote.
 */
using MelveVo.Plugin.Misc.LLMsTXTGenerator;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;

namespace LLMsTXTGenerator.Tests;

public class LicenceTests : IDisposable
{
    private readonly StoreHost _host = new();
    private readonly IServiceScope _scope;
    private readonly ISettingService _settings;

    public LicenceTests()
    {
        _scope = _host.Services.CreateScope();
        _settings = _scope.ServiceProvider.GetRequiredService<ISettingService>();
    }

    public void Dispose()
    {
        _scope.Dispose();
        _host.Dispose();
    }

    /// <summary>
    /// Each call builds a fresh instance, so nothing kept only in memory carries over. The trial
    /// test relies on this to show that the trial end was stored.
    /// </summary>
    private TestDataPlugin NewCheck() => ActivatorUtilities.CreateInstance<TestDataPlugin>(_scope.ServiceProvider);

    [Fact]
    public async Task FreshInstallRunsA30DayTrialThatTheServerWillNotExtend()
    {
        var licence = NewCheck();
        Assert.Equal(LicenseStatus.Unregistered, await licence.GetLicenseStatusAsync());
        // The expected end is today plus 30 days in UTC, formatted yyyy-MM-dd.
        var trialEnd = DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-dd");
        Assert.Equal(trialEnd, licence.GetTrialPeriodEnd());
        Assert.Contains(trialEnd, await licence.GetMessageAboutLicenceAsync());

        // The server refuses the renewal, this message is the only error recorded, and a new
        // instance afterwards still sees the same end date.
        Assert.False(await licence.RenewTrialPeriodAsync());
        Assert.Equal(["The licence server refused to extend the trial period."], licence.GetErrors());
        var again = NewCheck();
        Assert.Equal(LicenseStatus.Unregistered, await again.GetLicenseStatusAsync());
        Assert.Equal(trialEnd, again.GetTrialPeriodEnd());
    }

    [Fact]
    public async Task RefusedSerialNumberIsBadAndUnreachableServerAsksForSupport()
    {
        // A serial number the server refuses gives BadSerialNumber, but only after
        // RefreshRegisterAsync has run.
        await _settings.SetSettingAsync("LLMsTXTGeneratorSettings.SerialNumber", "NOT-A-KEY");
        var licence = NewCheck();
        await licence.RefreshRegisterAsync();
        Assert.Equal(LicenseStatus.BadSerialNumber, await licence.GetLicenseStatusAsync());
        Assert.Contains("The licence server refused this serial number.", licence.GetErrors());

        // Points this one instance at a loopback address with no licence server. Passing the
        // configuration to CreateInstance overrides the registered IConfiguration for that
        // instance only.
        var offline = new ConfigurationBuilder().AddInMemoryCollection(
            [new("LicenseServer:Url", "http://127.0.0.1:1")]).Build();
        licence = ActivatorUtilities.CreateInstance<TestDataPlugin>(_scope.ServiceProvider, (IConfiguration)offline);
        await licence.RefreshRegisterAsync();
        Assert.True(licence.HasErrors());
        // A server that cannot be reached reports ContactToSupport rather than a serial number
        // problem.
        Assert.Equal(LicenseStatus.ContactToSupport, await licence.GetLicenseStatusAsync());
    }

    [Fact]
    public async Task TrialStartedOver30DaysAgoHasExpired()
    {
        // A start time 31 days ago, in round-trip format, is one day past the 30-day trial.
        await _settings.SetSettingAsync(PluginLog.SystemName3, $"{{\"TrialStartUtc\":\"{DateTime.UtcNow.AddDays(-31):O}\"}}");
        var licence = NewCheck();
        Assert.Equal(LicenseStatus.TrialExpired, await licence.GetLicenseStatusAsync());
        Assert.Contains("expired", await licence.GetMessageAboutLicenceAsync());
    }
}
