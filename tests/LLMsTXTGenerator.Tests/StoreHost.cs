using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LLMsTXTGenerator.Tests;

/// <summary>
/// The stand-in host with the sample data, its own web root and the licence server stand-in on a free local port
/// </summary>
public sealed class StoreHost : WebApplicationFactory<Program>
{
    public static readonly string LicenseServerUrl = StartLicenseServer();

    public string WebRoot { get; } = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// The data file in place of the host's setting, when given
    /// </summary>
    public string DataFile { get; init; }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        if (DataFile != null)
            builder.UseSetting("DataFile", DataFile);
        builder.UseSetting("LicenseServer:Url", LicenseServerUrl);
        builder.UseSetting(WebHostDefaults.WebRootKey, WebRoot);
    }

    /// <summary>
    /// A browser on the store whose URL has this host name (127.0.0.1: the first store, localhost: the second)
    /// </summary>
    public HttpClient Browser(string host = "127.0.0.1") => CreateClient(new() { BaseAddress = new Uri($"http://{host}/") });

    /// <summary>
    /// Posts the configuration form as the page sends it: the plugin's defaults, then the given fields
    /// </summary>
    public static async Task<string> SaveAsync(HttpClient browser, params (string, string)[] fields)
    {
        var form = new Dictionary<string, string>
        {
            ["Enabled"] = "true", ["IncludeCategories"] = "true", ["IncludeProducts"] = "true", ["IncludeManufacturers"] = "true",
            ["IncludeTopics"] = "true", ["IncludeProductShortDescription"] = "true", ["MaxItemsPerFile"] = "10000"
        };
        foreach (var (name, value) in fields)
            form[name] = value;
        return await (await browser.PostAsync("/Admin/LLMsTXTGeneratorSettings/Configure", new FormUrlEncodedContent(form))).Content.ReadAsStringAsync();
    }

    private static string StartLicenseServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        var main = Assembly.Load("LicenseServer").EntryPoint!;
        new Thread(() => main.Invoke(null, [new[] { "--urls", url }])) { IsBackground = true }.Start();
        using var client = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try
            {
                client.PostAsync(url + "/trial", null).Wait();
                break;
            }
            catch (AggregateException)
            {
                Thread.Sleep(100);
            }
        }
        return url;
    }
}
