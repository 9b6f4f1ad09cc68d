/*
 * Drives the plugin end to end through an in-process StoreHost. Each test posts the admin
 * configuration form, triggers regeneration over HTTP, then reads the results back two ways: from
 * the files on disk in the host's web root and through the public llms routes. xUnit builds a new
 * FileTests per test, so every test gets a fresh host, temporary web root and browser on the first
 * store, and Dispose tears the host down. Files must be regenerated before they are read, since
 * both the disk listing and the public routes reflect only what the last regeneration wrote.
 */
using MelveVo.Plugin.Misc.LLMsTXTGenerator;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;

namespace LLMsTXTGenerator.Tests;

public class FileTests : IDisposable
{
    /// <summary>
    /// A new host per test means every test starts from the host's sample data and an empty
    /// temporary web root.
    /// </summary>
    private readonly StoreHost _host = new();
    private readonly HttpClient _browser;

    public FileTests() => _browser = _host.Browser();

    public void Dispose() => _host.Dispose();

    private string[] Written(int storeId)
    {
        // Lists the file names under files/llmstxt/store-{id}, sorted ordinally so the expected
        // arrays compare in a fixed order. A missing folder yields an empty array instead of
        // throwing, which lets a disabled store be checked with Assert.Empty.
        var folder = Path.Combine(_host.WebRoot, "files", "llmstxt", $"store-{storeId}");
        return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray()! : [];
    }

    private async Task<string> RegenerateAsync()
    {
        // Posts with no body and requires the success notice, so a failed regeneration stops the
        // test here. The page is returned because one test checks the file links listed on it.
        var page = await (await _browser.PostAsync("/Admin/LLMsTXTGeneratorSettings/RegenerateLLMsFiles", null)).Content.ReadAsStringAsync();
        Assert.Contains("success: The llms.txt files have been regenerated.", page);
        return page;
    }

    /// <summary>
    /// Turns on every optional section and sets a description containing &amp;, &lt; and &gt;,
    /// whose escaping is checked in the output.
    /// </summary>
    private static readonly (string, string)[] AllSections =
    [
        ("IncludeProductPrice", "true"), ("IncludeCMSPages", "true"), ("IncludeBlogPosts", "true"), ("IncludeNews", "true"),
        ("IncludeProductTags", "true"), ("CustomSection", "Contact: shop@example.com"), ("StoreDescription", "Books & <computers>")
    ];

    [Fact]
    public async Task RegenerateWritesEachStoresLanguagesWithTheSectionsThatAreOn()
    {
        // The first save is at the default scope. The client then switches to store 2 and disables
        // only that store through its override flag, so store 1 keeps everything enabled.
        await StoreHost.SaveAsync(_browser, AllSections);
        await _browser.GetAsync("/Admin/Setting/ChangeStoreScopeConfiguration?storeId=2");
        await StoreHost.SaveAsync(_browser, ("Enabled", "false"), ("Enabled_OverrideForStore", "true"));
        await RegenerateAsync();

        // Store 1 gets one unsuffixed file plus one per language, named by the lower-cased
        // culture. Store 2 gets nothing because it is disabled.
        Assert.Equal(["llms.txt", "llms_de-de.txt", "llms_en-us.txt"], Written(1));
        Assert.Empty(Written(2));
        var english = await _browser.GetStringAsync("/llms.txt");
        // The unsuffixed file must match the en-us file exactly.
        Assert.Equal(english, await _browser.GetStringAsync("/llms_en-us.txt"));
        // Fixes the exact layout. It begins with the title and the escaped description, followed
        // by sections separated by blank lines with one "- <NAME> : <URL>" line per item. The
        // product line adds the description, with its double space kept, and the price with its
        // currency code.
        Assert.StartsWith("<TITLE>Demo Store</TITLE>\n\n<DESCRIPTION>Books &amp; &lt;computers&gt;</DESCRIPTION>\n\n## CATEGORIES\n\n"
            + "- <NAME>Books</NAME> : <URL>http://127.0.0.1:5080/en/books</URL>\n"
            + "- <NAME>Computers</NAME> : <URL>http://127.0.0.1:5080/en/computers</URL>\n\n## PRODUCTS\n\n"
            + "- <NAME>Learning C#</NAME> : <URL>http://127.0.0.1:5080/en/learning-csharp</URL> : <DESCR>A book &amp;  more</DESCR> : <PRICE>36.00 USD</PRICE>\n", english);
        foreach (var expected in new[] { "## MANUFACTURERS", "<NAME>About us</NAME>", "## CMS PAGES\n\n- <NAME>Shipping</NAME> : <URL>http://127.0.0.1:5080/en/shipping</URL> : <DESCR>Fast  shipping worldwide</DESCR>",
            "<NAME>Hello world</NAME>", "## NEWS\n\n- <NAME>Store opened</NAME> : <URL>http://127.0.0.1:5080/en/store-opened</URL>", "<NAME>bestseller</NAME>", "Contact: shop@example.com" })
            Assert.Contains(expected, english);
        // None of these names may reach the English file. The German blog title is among them,
        // which shows that each file holds only its own language.
        foreach (var missing in new[] { "without slug", "Outlet", "Privacy notice", "Draft news", "unused", "Hallo Welt" })
            Assert.DoesNotContain(missing, english);
        var german = await _browser.GetStringAsync("/llms_de-de.txt");
        // The German file must use translated names and /de/ URLs with localized slugs.
        foreach (var expected in new[] { "<NAME>C# lernen</NAME>", "http://127.0.0.1:5080/de/buecher", "<NAME>Versand</NAME>", "<NAME>Hallo Welt</NAME>" })
            Assert.Contains(expected, german);

        // The client is still scoped to store 2. This save re-enables the store and switches off
        // the four main sections for that store only.
        await StoreHost.SaveAsync(_browser, ("Enabled", "true"), ("Enabled_OverrideForStore", "true"), ("IncludeCategories", "false"),
            ("IncludeProducts", "false"), ("IncludeManufacturers", "false"), ("IncludeTopics", "false"), ("IncludeCategories_OverrideForStore", "true"),
            ("IncludeProducts_OverrideForStore", "true"), ("IncludeManufacturers_OverrideForStore", "true"), ("IncludeTopics_OverrideForStore", "true"));
        await RegenerateAsync();
        Assert.Equal(["llms.txt", "llms_de-de.txt", "llms_en-us.txt"], Written(2));
        // Store 2 is reached by the host name localhost, and its item URLs use that host.
        var second = await _host.Browser("localhost").GetStringAsync("/llms.txt");
        Assert.StartsWith("<TITLE>Zweiter Laden</TITLE>", second);
        Assert.DoesNotContain("## CATEGORIES", second);
        Assert.DoesNotContain("## PRODUCTS", second);
        Assert.Contains("<NAME>Outlet-Angebote</NAME> : <URL>http://localhost:5080/de/outlet-angebote</URL>", second);
    }

    [Fact]
    public async Task PagesLinkToThePublicUrlsThatServeThem()
    {
        // Two items per file splits each language's output into three pages.
        await StoreHost.SaveAsync(_browser, ("MaxItemsPerFile", "2"));
        var admin = await RegenerateAsync();
        // Continuation pages take -2 and -3 before .txt. In ordinal order "llms-2.txt" comes
        // before "llms.txt" because '-' sorts before '.'.
        Assert.Equal(["llms-2.txt", "llms-3.txt", "llms.txt", "llms_de-de-2.txt", "llms_de-de-3.txt", "llms_de-de.txt",
            "llms_en-us-2.txt", "llms_en-us-3.txt", "llms_en-us.txt"], Written(1));
        Assert.Contains("<a href=\"http://127.0.0.1:5080/llms_de-de-2.txt\">llms_de-de-2.txt</a></td><td>Demo Store</td>", admin);

        foreach (var first in new[] { "/llms.txt", "/llms_de-de.txt" })
        {
            // Takes the text after the MORE PAGES heading and collects each value between <URL>
            // and </URL>. There must be exactly one link per continuation page.
            var links = (await _browser.GetStringAsync(first)).Split("## MORE PAGES")[1].Split("<URL>").Skip(1).Select(l => l.Split("</URL>")[0]).ToList();
            Assert.Equal(2, links.Count);
            for (var page = 2; page <= 3; page++)
            {
                // links[0] is page 2 and links[1] is page 3. Each must be served as text/plain,
                // show "page n of 3" in its title and name the first file it continues from.
                var response = await _browser.GetAsync(links[page - 2]);
                Assert.Equal("text/plain", response.Content.Headers.ContentType!.MediaType);
                var text = await response.Content.ReadAsStringAsync();
                Assert.Contains($"(page {page} of 3)</TITLE>\n\nContinued from http://127.0.0.1:5080{first}", text);
            }
        }
        Assert.Contains("<NAME>Keyboard</NAME> : <URL>http://127.0.0.1:5080/de/keyboard</URL>", await _browser.GetStringAsync("/llms_de-de-2.txt"));
        // These sections were not switched on in this test, so none of them may appear.
        foreach (var off in new[] { "## CMS PAGES\n", "## BLOG POSTS", "## NEWS", "## PRODUCT TAGS" })
            Assert.DoesNotContain(off, await _browser.GetStringAsync("/llms.txt"));

        // Saving with no fields restores MaxItemsPerFile 10000, and the next regeneration must
        // remove the stale continuation pages.
        await StoreHost.SaveAsync(_browser);
        await RegenerateAsync();
        Assert.Equal(["llms.txt", "llms_de-de.txt", "llms_en-us.txt"], Written(1));
    }

    [Fact]
    public async Task PublicRoutesAnswerNotFoundWhereNothingMayBeServed()
    {
        await RegenerateAsync();
        // A "-1" suffix is still answered as the first page.
        Assert.Equal(System.Net.HttpStatusCode.OK, (await _browser.GetAsync("/llms-1.txt")).StatusCode);
        // An unknown culture suffix and page numbers past those written both answer 404.
        foreach (var url in new[] { "/llms_english.txt", "/llms_en-us-5.txt", "/llms-5.txt" })
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await _browser.GetAsync(url)).StatusCode);

        var settings = _host.Services.GetRequiredService<ISettingService>();
        // Disabling store 2 directly in settings, without regenerating, is enough for its
        // /llms.txt to answer 404.
        await settings.SetSettingAsync("LLMsTXTGeneratorSettings.Enabled", false, 2);
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await _host.Browser("localhost").GetAsync("/llms.txt")).StatusCode);

        // A TrialStartUtc 31 days back, written under PluginLog.SystemName3, makes even enabled
        // store 1 answer 404.
        await settings.SetSettingAsync(PluginLog.SystemName3, $"{{\"TrialStartUtc\":\"{DateTime.UtcNow.AddDays(-31):O}\"}}");
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await _browser.GetAsync("/llms.txt")).StatusCode);
    }
}
