/*
 * Starts a host from its own data file, in which the plugin is recorded as installed at version
 * 0.90 with one saved setting. The test then requires three things: the configuration page shows
 * the "Maximum items per file" label, the saved value 250 survives both on the page and in
 * storage, and the plugin list still shows the plugin as installed.
 */
using MelveVo.Plugin.Misc.LLMsTXTGenerator;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;

namespace LLMsTXTGenerator.Tests;

public class UpdateTests
{
    [Fact]
    public async Task StartWithAnOlderInstalledVersionUpdatesResourcesAndKeepsSettings()
    {
        // The temporary file replaces the host's usual data through StoreHost.DataFile, and the
        // using statement disposes the host when the test ends.
        var dataFile = Path.GetTempFileName();
        await File.WriteAllTextAsync(dataFile, """
            {
              "Store": [ { "Id": 1, "Name": "Demo Store", "Url": "http://127.0.0.1:5080/", "DefaultLanguageId": 1 } ],
              "Language": [ { "Id": 1, "Name": "English", "LanguageCulture": "en-US", "UniqueSeoCode": "en" } ],
              "PluginDescriptor": [ { "SystemName": "MelveVo.LLMsTXTGenerator", "Installed": true, "Version": "0.90" } ],
              "Setting": [ { "Name": "LLMsTXTGeneratorSettings.MaxItemsPerFile", "Value": "250" } ]
            }
            """);
        using var host = new StoreHost { DataFile = dataFile };

        var page = await host.Browser().GetStringAsync("/Admin/LLMsTXTGeneratorSettings/Configure");
        Assert.Contains("Maximum items per file</label>", page);
        Assert.Contains("value=\"250\"", page);
        // Reading through ISettingService confirms that 250 is kept in storage, not only rendered
        // on the page.
        Assert.Equal(250, (await host.Services.GetRequiredService<ISettingService>().LoadSettingAsync<LLMsTXTGeneratorSettings>(1)).MaxItemsPerFile);
        Assert.Contains("MelveVo.LLMsTXTGenerator: installed", await host.Browser().GetStringAsync("/Admin/Plugin/List"));
    }
}
