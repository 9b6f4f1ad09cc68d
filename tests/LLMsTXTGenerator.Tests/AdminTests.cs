/*
 * Drives the plug-in's admin side end to end. Each test gets its own StoreHost and talks to it
 * through the HTTP client from Browser(). It then checks the returned pages, the files under the
 * host's web root, or the settings, resources and task read back from the host's services. xUnit
 * creates a new instance of the class for every test, so every test starts with a fresh host,
 * which Dispose ends.
 */
using MelveVo.Plugin.Misc.LLMsTXTGenerator;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.ScheduleTasks;

namespace LLMsTXTGenerator.Tests;

public class AdminTests : IDisposable
{
    private readonly StoreHost _host = new();
    private readonly HttpClient _browser;

    public AdminTests() => _browser = _host.Browser();

    public void Dispose() => _host.Dispose();

    private T Service<T>() where T : notnull => _host.Services.GetRequiredService<T>();

    /// <summary>
    /// Posts with no body and returns the response text whatever its status code, so callers check
    /// the content rather than success.
    /// </summary>
    private async Task<string> PostAsync(string url) => await (await _browser.PostAsync(url, null)).Content.ReadAsStringAsync();

    [Fact]
    public async Task ConfigurePageShowsSettingsLicenceAndStoreOverrides()
    {
        var list = await _browser.GetStringAsync("/Admin/Plugin/List");
        // Takes the text after the first href=" up to the next quote, e.g. <a href="/Admin/X">
        // gives /Admin/X, so the test relies on the configure link being the page's first href.
        var page = await _browser.GetStringAsync(list.Split("href=\"")[1].Split('"')[0]);
        Assert.Contains("Maximum items per file</label>", page);
        Assert.Contains("Licence status: Unregistered", page);
        Assert.Contains("error: The plugin is not registered: its trial period ends on", page);
        // With no store scope chosen the page has no per-store override fields; choosing store 2
        // below makes them appear.
        Assert.DoesNotContain("_OverrideForStore", page);

        page = await _browser.GetStringAsync("/Admin/Setting/ChangeStoreScopeConfiguration?storeId=2");
        Assert.Contains("name=\"Enabled_OverrideForStore\"", page);

        Assert.Contains("MelveVo.LLMsTXTGenerator The plugin is not registered", await _browser.GetStringAsync("/Admin/Common/Warnings"));
    }

    [Fact]
    public async Task SaveOverridesForOneStoreAndRefusesZeroItemsPerFile()
    {
        // Makes store 2 the scope, so the following save is made for store 2 while store 1 keeps
        // the shared Enabled value.
        await _browser.GetAsync("/Admin/Setting/ChangeStoreScopeConfiguration?storeId=2");
        var page = await StoreHost.SaveAsync(_browser, ("Enabled", "false"), ("Enabled_OverrideForStore", "true"), ("StoreDescription", "Outlet"));
        Assert.Contains("success: The settings have been saved.", page);

        var settings = Service<ISettingService>();
        Assert.False((await settings.LoadSettingAsync<LLMsTXTGeneratorSettings>(2)).Enabled);
        Assert.True((await settings.LoadSettingAsync<LLMsTXTGeneratorSettings>(1)).Enabled);
        // Outlet was posted without StoreDescription_OverrideForStore, so no store-2 value is kept
        // and store 2 is expected to read back an empty description.
        Assert.Equal("", (await settings.LoadSettingAsync<LLMsTXTGeneratorSettings>(2)).StoreDescription);

        // Zero is outside the accepted 1 to 100000, so the page shows the error and store 2's
        // stored value stays 10000.
        page = await StoreHost.SaveAsync(_browser, ("MaxItemsPerFile", "0"));
        Assert.Contains("must be between 1 and 100000", page);
        Assert.Equal(10000, (await settings.LoadSettingAsync<LLMsTXTGeneratorSettings>(2)).MaxItemsPerFile);
    }

    [Fact]
    public async Task RegenerateAndDeleteFiles()
    {
        var page = await PostAsync("/Admin/LLMsTXTGeneratorSettings/RegenerateLLMsFiles");
        Assert.Contains("success: The llms.txt files have been regenerated.", page);
        // Regeneration writes one folder per store under files/llmstxt in the web root; deleting
        // removes that whole folder.
        var files = Path.Combine(_host.WebRoot, "files", "llmstxt");
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(files, "store-1")));

        page = await PostAsync("/Admin/LLMsTXTGeneratorSettings/DeleteLLMsFiles");
        Assert.Contains("success: The llms.txt files have been deleted.", page);
        Assert.False(Directory.Exists(files));
    }

    [Fact]
    public async Task ExtendTrialShowsTheLicenceServersRefusal()
    {
        var page = await PostAsync("/Admin/LLMsTXTGeneratorSettings/ExtendTrial");
        Assert.Contains("error: The licence server refused to extend the trial period.", page);
    }

    [Fact]
    public async Task ScheduledTaskRegeneratesTheFiles()
    {
        var run = await _browser.PostAsync($"/Admin/ScheduleTask/RunTask?type={LLMsTXTGeneratorDefaults.TaskType}", null);
        run.EnsureSuccessStatusCode();
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(_host.WebRoot, "files", "llmstxt", "store-2")));
    }

    [Fact]
    public async Task UninstallRemovesSettingsResourcesAndTaskAndInstallBringsThemBack()
    {
        const string resource = "Plugins.MelveVo.LLMsTXTGenerator.Admin.Configure.ExtendTrial";
        var settings = Service<ISettingService>();
        // Uses & rather than &&, so all three lookups run on every call; GetResourceAsync returns
        // the key itself when no resource exists, hence a result unequal to the key means the
        // resource is present.
        async Task<bool> InstalledAsync() =>
            await settings.GetSettingByKeyAsync<string>("LLMsTXTGeneratorSettings.MaxItemsPerFile") != null
            & await Service<ILocalizationService>().GetResourceAsync(resource) != resource
            & await Service<IScheduleTaskService>().GetTaskByTypeAsync(LLMsTXTGeneratorDefaults.TaskType) != null;

        Assert.True(await InstalledAsync());
        Assert.Contains("uninstalled", await PostAsync($"/Admin/Plugin/Uninstall?systemName={PluginLog.SystemName}"));
        Assert.False(await settings.SettingExistsAsync(new LLMsTXTGeneratorSettings(), s => s.Enabled));
        Assert.Equal(resource, await Service<ILocalizationService>().GetResourceAsync(resource));
        Assert.Null(await Service<IScheduleTaskService>().GetTaskByTypeAsync(LLMsTXTGeneratorDefaults.TaskType));

        Assert.Contains("installed", await PostAsync($"/Admin/Plugin/Install?systemName={PluginLog.SystemName}"));
        Assert.True(await InstalledAsync());
    }

    [Fact]
    public async Task LogActionsAnswer()
    {
        (await _browser.PostAsync("/Admin/LLMsTXTGeneratorSettings/ClearLogFile", null)).EnsureSuccessStatusCode();
        (await _browser.GetAsync("/Admin/LLMsTXTGeneratorSettings/GetLogFile")).EnsureSuccessStatusCode();
    }
}
