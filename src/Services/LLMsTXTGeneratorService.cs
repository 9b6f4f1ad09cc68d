/*
 * Generates llms.txt files for each enabled store and each of its languages, and lists or deletes
 * the files already on disk. CreateFilesAsync takes a process-wide lock, loads each store's own
 * settings and hands enabled stores to GenerateForStoreAsync. That builds one StoreContext per
 * store and reuses it for every language, swapping in the current language before
 * GeneratePageSetAsync. GeneratePageSetAsync appends the sections in a fixed order into the first
 * page and puts every further block of products into its own page. WriteLanguagePagesAsync then
 * writes each page through a temp file and records its name, so files from earlier runs that were
 * not rewritten can be removed afterwards.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Domain;
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Logger;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Services.Blogs;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Services.Topics;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Services;

/// <summary>
/// Every section method reads the current store, language, currency and settings from the
/// StoreContext passed in, so it must be fully filled before GeneratePageSetAsync runs.
/// </summary>
public class LLMsTXTGeneratorService : ILLMsTXTGeneratorService
{
    #region Fields

    protected readonly IStoreService storeService;
    protected readonly ILanguageService languageService;
    protected readonly ICategoryService categoryService;
    protected readonly IProductService productService;
    protected readonly IManufacturerService manufacturerService;
    protected readonly ITopicService topicService;
    protected readonly IBlogService blogService;
    /// <summary>
    /// Only used to fetch published news items for a language and store, capped by the shared blog
    /// and news limit.
    /// </summary>
    protected readonly NopNewsReader newsReader;
    protected readonly IProductTagService productTagService;
    protected readonly ILocalizationService localizationService;
    protected readonly IUrlRecordService urlRecordService;
    protected readonly ITaxService taxService;
    protected readonly IPriceCalculationService priceCalculationService;
    protected readonly IPriceFormatter priceFormatter;
    protected readonly ICurrencyService currencyService;
    protected readonly ICustomerService customerService;
    protected readonly ISettingService settingService;
    protected readonly IWebHelper webHelper;
    protected readonly INopFileProvider fileProvider;
    /// <summary>
    /// Supplies the CMS pages as a JSON string that AppendCMSPagesAsync parses; its failures are
    /// logged and never stop generation.
    /// </summary>
    protected readonly CMSManagerAdapter cmsManagerAdapter;
    /// <summary>
    /// Injected settings, read only for the debug flag; generation uses the per-store settings
    /// loaded in CreateFilesAsync and carried in StoreContext.settings.
    /// </summary>
    protected readonly LLMsTXTGeneratorSettings settings;
    protected readonly ZENDATRALogger zendatraLogger;

    /// <summary>
    /// Fixed in the constructor from the injected settings, so logging follows that flag and not
    /// the showDebugInfo value of the per-store settings loaded later.
    /// </summary>
    private readonly bool debugMode;
    /// <summary>
    /// Static with a count of one, so across all instances of this service at most one generation
    /// runs at a time.
    /// </summary>
    private static readonly SemaphoreSlim generateLock = new(1, 1);
    /// <summary>
    /// UTF-8 without a byte order mark, so each file starts directly with its title line.
    /// </summary>
    private static readonly System.Text.Encoding llmsTxtEncoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    #endregion Fields

    #region Constructor

    public LLMsTXTGeneratorService(IStoreService storeService,
        ILanguageService languageService,
        ICategoryService categoryService,
        IProductService productService,
        IManufacturerService manufacturerService,
        ITopicService topicService,
        IBlogService blogService,
        NopNewsReader newsReader,
        IProductTagService productTagService,
        ILocalizationService localizationService,
        IUrlRecordService urlRecordService,
        ITaxService taxService,
        IPriceCalculationService priceCalculationService,
        IPriceFormatter priceFormatter,
        ICurrencyService currencyService,
        ICustomerService customerService,
        ISettingService settingService,
        IWebHelper webHelper,
        INopFileProvider fileProvider,
        CMSManagerAdapter cmsManagerAdapter,
        LLMsTXTGeneratorSettings settings,
        ZENDATRALogger zendatraLogger)
    {
        this.storeService = storeService;
        this.languageService = languageService;
        this.categoryService = categoryService;
        this.productService = productService;
        this.manufacturerService = manufacturerService;
        this.topicService = topicService;
        this.blogService = blogService;
        this.newsReader = newsReader;
        this.productTagService = productTagService;
        this.localizationService = localizationService;
        this.urlRecordService = urlRecordService;
        this.taxService = taxService;
        this.priceCalculationService = priceCalculationService;
        this.priceFormatter = priceFormatter;
        this.currencyService = currencyService;
        this.customerService = customerService;
        this.settingService = settingService;
        this.webHelper = webHelper;
        this.fileProvider = fileProvider;
        this.cmsManagerAdapter = cmsManagerAdapter;
        this.settings = settings;
        this.debugMode = settings.showDebugInfo;
        this.zendatraLogger = zendatraLogger;
    }

    #endregion Constructor

    #region Methods

    #region Service operation methods

    public virtual async Task<bool> CreateFilesAsync()
    {
        // A zero timeout makes this a try-only acquire: a second caller gets false at once instead
        // of queuing behind the running generation.
        if (!await generateLock.WaitAsync(TimeSpan.Zero))
        {
            await LogMessageAsync("LLMs.txt: Generation already in progress — skipping");
            return false;
        }

        try
        {
            await LogMessageAsync("LLMs.txt: Starting llms.txt generation");

            var stores = await storeService.GetAllStoresAsync();

            foreach (var store in stores)
            {
                // Settings are loaded per store, so Enabled and every Include flag can differ
                // between stores.
                var storeSettings = await settingService.LoadSettingAsync<LLMsTXTGeneratorSettings>(store.Id);

                if (!storeSettings.Enabled)
                {
                    await LogMessageAsync($"LLMs.txt: Store '{store.Name}' (Id={store.Id}) is not enabled — skipping");
                }
                else
                {
                    await LogMessageAsync($"LLMs.txt: Processing store '{store.Name}' (Id={store.Id})");

                    await GenerateForStoreAsync(store, storeSettings);
                }
            }

            await LogMessageAsync("LLMs.txt: llms.txt generation completed successfully");
            return true;
        }
        catch (Exception ex)
        {
            // Logged only in debug mode, then rethrown so the caller sees the failure; stores
            // after the failing one are not processed.
            await LogMessageAsync($"LLMs.txt: *** ERROR during generation *** — {ex.Message} — {ex.StackTrace}");
            throw;
        }
        finally
        {
            // Reached only after the lock was acquired, because the early return above happens
            // before the try block.
            generateLock.Release();
        }
    }
    /// <summary>
    /// Reads what is on disk now and generates nothing; only files matching "llms*.txt" in each
    /// store folder are listed, with URLs built from the store URL and the bare file name.
    /// </summary>
    public virtual async Task<IList<LLMsFileInfo>> GetGeneratedFilesAsync()
    {
        var result = new List<LLMsFileInfo>();

        var baseDir = fileProvider.GetAbsolutePath(LLMsTXTGeneratorDefaults.LLMsFileDirectory);

        if (!fileProvider.DirectoryExists(baseDir))
        {
            return result;
        }

        // Enumerate store-specific directories
        var stores = await storeService.GetAllStoresAsync();

        foreach (var store in stores)
        {
            var storeDir = fileProvider.Combine(baseDir, $"store-{store.Id}");

            // Stores that have never been generated, or that were skipped as disabled, simply have
            // no folder and add no entries.
            if (!fileProvider.DirectoryExists(storeDir))
            {
                continue;
            }

            var files = fileProvider.GetFiles(storeDir, "llms*.txt", true);
            // A store without a URL falls back to the current request's store location, the same
            // rule GenerateForStoreAsync uses for baseUrl.
            var storeBaseUrl = store.Url?.TrimEnd('/') ?? webHelper.GetStoreLocation().TrimEnd('/');

            foreach (var filePath in files)
            {
                var fileName = fileProvider.GetFileName(filePath);
                // Size and last write time come straight from the file system, so LastGenerated
                // reflects the last overwrite by CreateFileAsync.
                var fileInfo = new FileInfo(filePath);

                result.Add(new LLMsFileInfo
                {
                    FileName = fileName,
                    FullUrl = storeBaseUrl + "/" + fileName,
                    PhysicalPath = filePath,
                    LastGenerated = fileInfo.LastWriteTimeUtc,
                    FileSizeBytes = fileInfo.Length,
                    StoreId = store.Id,
                    StoreName = store.Name
                });
            }
        }

        // Sorted by store name, then file name, so files of one store stay together.
        return result.OrderBy(f => f.StoreName).ThenBy(f => f.FileName).ToList();
    }

    /// <summary>
    /// Removes the whole output directory, with every store folder in it, not only the llms files.
    /// </summary>
    public virtual void DeleteAllFiles()
    {
        var baseDir = fileProvider.GetAbsolutePath(LLMsTXTGeneratorDefaults.LLMsFileDirectory);

        if (!fileProvider.DirectoryExists(baseDir))
        {
            return;
        }

        fileProvider.DeleteDirectory(baseDir);
    }

    #endregion Service operation methods

    #region Utility methods
    /// <summary>
    /// All logging goes through here, so nothing is logged, errors included, unless debug mode was
    /// on at construction.
    /// </summary>
    protected virtual async Task LogMessageAsync(string message)
    {
        if (debugMode)
        {
            await zendatraLogger.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// Returns a full absolute URL rather than a bare slug, or null when the entity has no slug,
    /// which makes every caller skip that entity. Example: baseUrl B, SEO code "fr" with language
    /// URLs enabled and slug "blue-shirt" gives "B/fr/blue-shirt"; with language URLs disabled it
    /// gives "B/blue-shirt".
    /// </summary>
    protected virtual async Task<string> GetSeNameAsync(string entityName, int entityId, StoreContext ctx, bool ensureTwoPublishedLanguages = true)
    {
        var slug = await urlRecordService.GetSeNameAsync(entityId, entityName, ctx.language.Id, true, ensureTwoPublishedLanguages);

        if (string.IsNullOrEmpty(slug))
        {
            return null;
        }

        // The language code is inserted only when SEO-friendly language URLs are on and the
        // language has a code, matching how the store routes localized pages.
        if (ctx.localizationSettings.SeoFriendlyUrlsForLanguagesEnabled && !string.IsNullOrEmpty(ctx.language.UniqueSeoCode))
        {
            return $"{ctx.baseUrl}/{ctx.language.UniqueSeoCode}/{slug}";
        }

        return ctx.baseUrl + "/" + slug;
    }

    /// <summary>
    /// Cuts to maxLength characters and then adds "...", so a cut result is three characters longer
    /// than the limit. Example: a 200-character text with limit 150 becomes 153 characters; null,
    /// empty or short text comes back unchanged.
    /// </summary>
    protected virtual string Truncate(string text, int maxLength)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
        {
            return text;
        }

        return text[..maxLength] + "...";
    }

    protected virtual string EscapeHtml(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        // The ampersand is replaced first so the entities produced by the later replacements are
        // not escaped a second time. Example: "A&B<" becomes "A&amp;B&lt;".
        return text
            .Replace("&", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;")
            .Replace("\"", "&quot;");
    }

    /// <summary>
    /// Turns HTML into plain text: script and style blocks go first with their content, then
    /// entities are decoded, then every remaining tag becomes a space and the ends are trimmed.
    /// Inner runs of whitespace are kept; callers escape the result before writing it.
    /// </summary>
    protected virtual string SanitizeHtml(string html)
    {
        if (string.IsNullOrEmpty(html))
        {
            return html;
        }

        // The back-reference makes the closing tag match the opening one, Singleline lets the
        // block span lines, and the lazy match stops at the first closing tag. Example:
        // "<style>x</style>Hi" becomes " Hi".
        html = System.Text.RegularExpressions.Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", " ", System.Text.RegularExpressions.RegexOptions.Singleline);

        html = System.Net.WebUtility.HtmlDecode(html);

        // Runs after decoding, so markup written as entities in the source, such as "&lt;b&gt;",
        // is decoded into a tag here and removed as well.
        html = System.Text.RegularExpressions.Regex.Replace(html, @"<[^>]+>", " ");
        html = html.Trim();

        return html;
    }

    /// <summary>Returns the file name for a given culture token and page number.</summary>
    public static string PageFileName(string cultureToken, int pageNumber)
    {
        // Page numbers of one and below, zero and negatives included, map to the unpaginated name;
        // a null culture token selects the default-language names without a culture.
        if (pageNumber <= 1)
        {
            return cultureToken != null
                ? string.Format(LLMsTXTGeneratorDefaults.FileNamePattern, cultureToken)
                : LLMsTXTGeneratorDefaults.DefaultFileName;
        }

        return cultureToken != null
            ? string.Format(LLMsTXTGeneratorDefaults.PaginatedLanguageFileNamePattern, cultureToken, pageNumber)
            : string.Format(LLMsTXTGeneratorDefaults.PaginatedFileNamePattern, pageNumber);
    }

    /// <summary>
    /// The content goes to a temp file first and is then moved over the final name, so a reader
    /// sees either the previous file or the complete new one. If writing fails, the final file
    /// stays as it was and the temp file is deleted by the cleanup in GenerateForStoreAsync.
    /// </summary>
    protected virtual async Task CreateFileAsync(string storeDir, string fileName, string content)
    {
        var finalPath = fileProvider.Combine(storeDir, fileName);
        var tempPath = finalPath + LLMsTXTGeneratorDefaults.TempFileExtension;
        await fileProvider.WriteAllTextAsync(tempPath, content, llmsTxtEncoding);
        File.Move(tempPath, finalPath, overwrite: true);
    }

    /// <summary>
    /// Generates the files of one store: one file group per language, plus an unlocalized group for the default language.
    /// Files left over from earlier runs are removed afterwards.
    /// </summary>
    protected virtual async Task GenerateForStoreAsync(Store store, LLMsTXTGeneratorSettings settings)
    {
        // The same "store-{Id}" folder under the output directory that GetGeneratedFilesAsync
        // reads.
        var storeDir = fileProvider.Combine(fileProvider.GetAbsolutePath(LLMsTXTGeneratorDefaults.LLMsFileDirectory), $"store-{store.Id}");

        if (!fileProvider.DirectoryExists(storeDir))
        {
            fileProvider.CreateDirectory(storeDir);
        }

        var languages = await languageService.GetAllLanguagesAsync(false, store.Id);
        // Falls back to the first language when the store's default language is not in the list;
        // with no language at all the method returns before cleanup, so files from earlier runs
        // stay on disk.
        var defaultLanguage = languages.FirstOrDefault(l => l.Id == store.DefaultLanguageId) ?? languages.FirstOrDefault();

        if (defaultLanguage == null)
        {
            return;
        }

        var localizationSettings = await settingService.LoadSettingAsync<LocalizationSettings>(store.Id);
        var taxSettings = await settingService.LoadSettingAsync<TaxSettings>(store.Id);
        var currencySettings = await settingService.LoadSettingAsync<CurrencySettings>(store.Id);

        // Built once per store and shared by all languages; only language is reassigned in the
        // loop below.
        var ctx = new StoreContext
        {
            store = store,
            baseUrl = store.Url?.TrimEnd('/') ?? webHelper.GetStoreLocation().TrimEnd('/'),
            settings = settings,
            localizationSettings = localizationSettings,
            currency = (await currencyService.GetAllCurrenciesAsync(false, store.Id)).FirstOrDefault()
                ?? await currencyService.GetCurrencyByIdAsync(currencySettings.PrimaryStoreCurrencyId),
            pricesIncludeTax = taxSettings.TaxDisplayType == TaxDisplayType.IncludingTax,
            customer = await customerService.GetOrCreateBackgroundTaskUserAsync(),
            maxItemsPerFile = settings.MaxItemsPerFile > 0 ? settings.MaxItemsPerFile : LLMsTXTGeneratorDefaults.DefaultMaxItemsPerFile
        };

        // Case-insensitive because it is compared against file names read back from disk in the
        // cleanup loop.
        var expectedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var language in languages)
        {
            await LogMessageAsync($"LLMs.txt: Generating language '{language.Name}' ({language.LanguageCulture})");

            ctx.language = language;
            // All queries run once per language; the resulting pages are reused for the
            // default-language group below instead of querying again.
            var pages = await GeneratePageSetAsync(ctx);

            await WriteLanguagePagesAsync(storeDir, pages, ctx, ctx.cultureToken, expectedFiles);

            if (language.Id == defaultLanguage.Id)
            {
                // The default language is written twice, once under culture names and once under
                // the culture-less default names. The texts differ only in page links, which
                // BuildPageContent builds from the group's own token.
                await WriteLanguagePagesAsync(storeDir, pages, ctx, null, expectedFiles);
            }
        }

        // Deletes every .txt file in the store folder that this run did not write. Example: a run
        // that wrote three product pages followed by one that writes two removes the third page;
        // files of a removed language go the same way.
        foreach (var filePath in fileProvider.GetFiles(storeDir, "*.txt", true))
        {
            if (!expectedFiles.Contains(fileProvider.GetFileName(filePath)))
            {
                fileProvider.DeleteFile(filePath);
            }
        }

        // Removes temp files left behind by a write that failed between creating the temp file and
        // moving it.
        foreach (var filePath in fileProvider.GetFiles(storeDir, "*" + LLMsTXTGeneratorDefaults.TempFileExtension, true))
        {
            fileProvider.DeleteFile(filePath);
        }
    }

    /// <summary>
    /// Generates paginated files for a single language/page type combination.
    /// Adds all written file names to <paramref name="expectedFiles"/>.
    /// </summary>
    protected virtual async Task WriteLanguagePagesAsync(
        string storeDir,
        PageSet pages,
        StoreContext ctx,
        string cultureToken,
        HashSet<string> expectedFiles)
    {
        // Page 1
        var fileName1 = PageFileName(cultureToken, 1);
        // Page 1 is always written, even when no section produced any content.
        var content1 = BuildPageContent(pages, ctx, cultureToken, 1);
        await CreateFileAsync(storeDir, fileName1, content1);
        expectedFiles.Add(fileName1);

        // Pages 2 … N
        for (int p = 2; p <= pages.TotalPages; p++)
        {
            var fileNameP = PageFileName(cultureToken, p);
            var contentP = BuildPageContent(pages, ctx, cultureToken, p);
            await CreateFileAsync(storeDir, fileNameP, contentP);
            expectedFiles.Add(fileNameP);
        }
    }

    /// <summary>Builds the text of one page. Page 1 holds the full header and, when there are further pages,
    /// links to them; every further page holds a short header followed by its block of products.</summary>
    private string BuildPageContent(PageSet pages, StoreContext ctx, string cultureToken, int pageNumber)
    {
        if (pageNumber <= 1)
        {
            // A single page is returned unchanged, without the MORE PAGES section.
            if (pages.TotalPages == 1)
            {
                return pages.firstPage;
            }

            var sb = new System.Text.StringBuilder(pages.firstPage);
            sb.AppendLine("## MORE PAGES");
            sb.AppendLine();

            for (var p = 2; p <= pages.TotalPages; p++)
            {
                // Links use the token of the group being written, so the default group points at
                // the culture-less page names. Example: with three pages, links to pages 2 and 3
                // are added.
                sb.AppendLine($"- <NAME>Page {p} of {pages.TotalPages}</NAME> : <URL>{ctx.baseUrl}/{PageFileName(cultureToken, p)}</URL>");
            }

            sb.AppendLine();
            return sb.ToString();
        }

        var sb2 = new System.Text.StringBuilder();
        sb2.AppendLine($"<TITLE>{pages.title} (page {pageNumber} of {pages.TotalPages})</TITLE>");
        sb2.AppendLine();
        // Further pages point back to page 1 of the same group, so each file can be followed from
        // the main file and back.
        sb2.AppendLine($"Continued from {ctx.baseUrl}/{PageFileName(cultureToken, 1)}");
        sb2.AppendLine();
        sb2.AppendLine("## PRODUCTS");
        sb2.AppendLine();
        // Page 2 is stored at index 0, so page n reads content[n - 2].
        sb2.Append(pages.content[pageNumber - 2]);
        return sb2.ToString();
    }

    protected virtual async Task<PageSet> GeneratePageSetAsync(
        StoreContext ctx)
    {
        var sb = new System.Text.StringBuilder();
        var pages = new PageSet();

        // The localized store name becomes the title; it is escaped once here and reused as is in
        // every further page header.
        var storeName = await localizationService.GetLocalizedAsync(ctx.store, s => s.Name, ctx.language.Id);
        pages.title = EscapeHtml(storeName);

        sb.AppendLine($"<TITLE>{pages.title}</TITLE>");

        sb.AppendLine();

        if (!string.IsNullOrWhiteSpace(ctx.settings.StoreDescription))
        {
            sb.AppendLine($"<DESCRIPTION>{EscapeHtml(ctx.settings.StoreDescription)}</DESCRIPTION>");
        }
        else
        {
            // Falls back to the already escaped title, so it is not escaped again.
            sb.AppendLine($"<DESCRIPTION>{pages.title}</DESCRIPTION>");
        }

        sb.AppendLine();

        // Sections are appended in this fixed order; only products spill into further pages, so
        // everything after the products still lands in page 1 after the first product block.
        if (ctx.settings.IncludeCategories)
        {
            await AppendCategoriesAsync(sb, ctx);
        }

        if (ctx.settings.IncludeProducts)
        {
            await AppendProductsAsync(sb, pages, ctx);
        }

        if (ctx.settings.IncludeManufacturers)
        {
            await AppendManufacturersAsync(sb, ctx);
        }

        if (ctx.settings.IncludeTopics)
        {
            await AppendTopicsAsync(sb, ctx);
        }

        if (ctx.settings.IncludeCMSPages)
        {
            await AppendCMSPagesAsync(sb, ctx);
        }

        if (ctx.settings.IncludeBlogPosts)
        {
            await AppendBlogPostsAsync(sb, ctx);
        }

        if (ctx.settings.IncludeNews)
        {
            await AppendNewsItemsAsync(sb, ctx);
        }

        if (ctx.settings.IncludeProductTags)
        {
            await AppendProductTagsAsync(sb, ctx);
        }

        // Appended last and independent of the Include flags; it does nothing when the custom text
        // is blank.
        AppendCustomSection(sb, ctx);

        pages.firstPage = sb.ToString();

        return pages;
    }

    protected virtual async Task AppendCategoriesAsync(
        System.Text.StringBuilder sb,
        StoreContext ctx)
    {
        // Hidden categories are excluded; sorting uses the stored, not the localized, name as
        // tie-breaker.
        var categories = await categoryService.GetAllCategoriesAsync(ctx.store.Id, false);

        if (categories.Any())
        {
            sb.AppendLine("## CATEGORIES");
            sb.AppendLine();

            foreach (var category in categories.OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name))
            {
                var slug = await GetSeNameAsync("Category", category.Id, ctx);

                // Categories without a slug are left out, yet the heading stays even when every
                // category is skipped.
                if (string.IsNullOrEmpty(slug))
                {
                    continue;
                }

                var name = await localizationService.GetLocalizedAsync(category, c => c.Name, ctx.language.Id);
                sb.AppendLine($"- <NAME>{EscapeHtml(name)}</NAME> : <URL>{slug}</URL>");
            }

            sb.AppendLine();
        }
    }

    /// <summary>
    /// Appends the first block of products to the header; every further block becomes a page of its own.
    /// </summary>
    protected virtual async Task AppendProductsAsync(
        System.Text.StringBuilder sb,
        PageSet pages,
        StoreContext ctx)
    {
        // Only the first block is loaded here; its TotalPages tells the loop below how many
        // further blocks exist. Example: 250 products with 100 per file gives three pages, with
        // blocks 1 and 2 stored as pages 2 and 3.
        var products = await productService.SearchProductsAsync(pageIndex: 0, pageSize: ctx.maxItemsPerFile,
            storeId: ctx.store.Id, visibleIndividuallyOnly: true);

        if (!products.Any())
        {
            return;
        }

        sb.AppendLine("## PRODUCTS");
        sb.AppendLine();

        await AppendProductsAsync(sb, products, ctx);

        sb.AppendLine();

        // Each block is queried again by index; an empty block ends the loop early, for example
        // when products were removed while the run was going.
        for (var pageIndex = 1; pageIndex < products.TotalPages; pageIndex++)
        {
            var nextProducts = await productService.SearchProductsAsync(pageIndex: pageIndex, pageSize: ctx.maxItemsPerFile,
                storeId: ctx.store.Id, visibleIndividuallyOnly: true);

            if (!nextProducts.Any())
            {
                break;
            }

            var pageSb = new System.Text.StringBuilder();
            await AppendProductsAsync(pageSb, nextProducts, ctx);
            // Products skipped for lacking a slug still count toward a block, so a page can hold
            // fewer lines than maxItemsPerFile.
            pages.content.Add(pageSb.ToString());
        }
    }

    /// <summary>
    /// Writes one line per product into the given builder; the caller decides whether that builder
    /// is page 1 or a further page.
    /// </summary>
    protected virtual async Task AppendProductsAsync(
        System.Text.StringBuilder sb,
        IPagedList<Nop.Core.Domain.Catalog.Product> products,
        StoreContext ctx)
    {
        foreach (var product in products)
        {
            var slug = await GetSeNameAsync("Product", product.Id, ctx);

            if (string.IsNullOrEmpty(slug))
            {
                continue;
            }

            var name = await localizationService.GetLocalizedAsync(product, p => p.Name, ctx.language.Id);

            var line = new System.Text.StringBuilder(
                $"- <NAME>{EscapeHtml(name)}</NAME> : <URL>{slug}</URL>");

            if (ctx.settings.IncludeProductShortDescription)
            {
                var shortDesc = await localizationService.GetLocalizedAsync(product, p => p.ShortDescription, ctx.language.Id);

                if (!string.IsNullOrWhiteSpace(shortDesc))
                {
                    var plain = SanitizeHtml(shortDesc);
                    // Escaping comes after truncation so an entity such as "&amp;" is never cut in
                    // half; the 150-character limit applies to the plain text.
                    var truncated = Truncate(plain, 150);
                    line.Append($" : <DESCR>{EscapeHtml(truncated)}</DESCR>");
                }
            }

            // Products with a base price of zero or less get no price, whatever the final price
            // calculation would return.
            if (ctx.settings.IncludeProductPrice && product.Price > 0)
            {
                // Final price for a quantity of one with discounts applied and no additional
                // charge; only the discounted amount is used.
                var (_, priceWithDiscountBase, _, _) = await priceCalculationService.GetFinalPriceAsync(
                    product, ctx.customer, ctx.store, decimal.Zero,
                    includeDiscounts: true, quantity: 1);

                // ctx.pricesIncludeTax decides whether the returned price includes tax, following
                // the store's tax display type.
                var (priceWithDiscountInclTax, _) = await taxService.GetProductPriceAsync(
                    product, priceWithDiscountBase, ctx.pricesIncludeTax, ctx.customer);

                // Prices are calculated in the primary store currency and converted to the context
                // currency only here, right before formatting.
                var priceWithDiscount = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(priceWithDiscountInclTax, ctx.currency);

                // Formatted with the currency symbol for the current language, with the same tax
                // flag used in the calculation.
                var priceWithDiscountFormatted = await priceFormatter.FormatPriceAsync(
                    priceWithDiscount, showCurrency: true, ctx.currency, ctx.language.Id, ctx.pricesIncludeTax);

                line.Append($" : <PRICE>{priceWithDiscountFormatted}</PRICE>");
            }

            sb.AppendLine(line.ToString());
        }
    }

    protected virtual async Task AppendManufacturersAsync(
        System.Text.StringBuilder sb,
        StoreContext ctx)
    {
        // Manufacturers are sorted by display order, then stored name, and skipped when they have
        // no slug.
        var manufacturers = await manufacturerService.GetAllManufacturersAsync(storeId: ctx.store.Id);

        if (manufacturers.Any())
        {
            sb.AppendLine("## MANUFACTURERS");
            sb.AppendLine();

            foreach (var manufacturer in manufacturers.OrderBy(m => m.DisplayOrder).ThenBy(m => m.Name))
            {
                var slug = await GetSeNameAsync("Manufacturer", manufacturer.Id, ctx);

                if (string.IsNullOrEmpty(slug))
                {
                    continue;
                }

                var name = await localizationService.GetLocalizedAsync(manufacturer, m => m.Name, ctx.language.Id);

                var line = $"- <NAME>{EscapeHtml(name)}</NAME> : <URL>{slug}</URL>";

                sb.AppendLine(line);
            }

            sb.AppendLine();
        }
    }

    protected virtual async Task AppendTopicsAsync(
        System.Text.StringBuilder sb,
        StoreContext ctx)
    {
        var topics = await topicService.GetAllTopicsAsync(ctx.store.Id, ignoreAcl: false, showHidden: false);

        // Only published topics marked for the sitemap are listed; the log below reports the count
        // after this filter.
        var systemTopics = topics
            .Where(t => t.IncludeInSitemap && t.Published)
            .OrderBy(t => t.DisplayOrder)
            .ThenBy(t => t.SystemName)
            .ToList();

        await LogMessageAsync($"LLMs.txt: Topics — total={systemTopics.Count}");

        if (systemTopics.Count > 0)
        {
            sb.AppendLine("## CMS PAGES (TOPICS)");
            sb.AppendLine();

            foreach (var topic in systemTopics)
            {
                var slug = await GetSeNameAsync("Topic", topic.Id, ctx);

                if (string.IsNullOrEmpty(slug))
                {
                    continue;
                }

                // Falls back to the system name only when the localized title is null; an empty
                // title is written as empty.
                var label = await localizationService.GetLocalizedAsync(topic, t => t.Title, ctx.language.Id)
                    ?? topic.SystemName;

                sb.AppendLine($"- <NAME>{EscapeHtml(label)}</NAME> : <URL>{slug}</URL>");
            }

            sb.AppendLine();
        }
    }

    protected virtual async Task AppendProductTagsAsync(
        System.Text.StringBuilder sb,
        StoreContext ctx)
    {
        // Counts are per store; a tag is kept only when it appears in the counts with at least one
        // product, so tags missing from the dictionary are dropped.
        var tagCounts = await productTagService.GetProductCountAsync(ctx.store.Id);
        var tags = (await productTagService.GetAllProductTagsAsync())
            .Where(t => tagCounts.TryGetValue(t.Id, out var count) && count > 0)
            .OrderBy(t => t.Name)
            .ToList();

        if (tags.Count > 0)
        {
            sb.AppendLine("## PRODUCT TAGS");
            sb.AppendLine();

            foreach (var tag in tags)
            {
                var slug = await GetSeNameAsync("ProductTag", tag.Id, ctx);

                if (string.IsNullOrEmpty(slug))
                {
                    continue;
                }

                // Tags are sorted by stored name before their localized name is looked up, so the
                // written order can differ from the localized alphabetical order.
                var name = await localizationService.GetLocalizedAsync(tag, t => t.Name, ctx.language.Id);
                sb.AppendLine($"- <NAME>{EscapeHtml(name)}</NAME> : <URL>{slug}</URL>");
            }

            sb.AppendLine();
        }
    }

    protected virtual async Task AppendCMSPagesAsync(
        System.Text.StringBuilder sb,
        StoreContext ctx)
    {
        string items;

        try
        {
            // An adapter exception drops only this section; the rest of the page is still
            // generated.
            items = await cmsManagerAdapter.TryGetPagesJsonAsync(ctx.store.Id, ctx.language.Id);
        }
        catch (Exception ex)
        {
            await LogMessageAsync("LLMs.txt: AplicarsoCMSPages — adapter error: " + ex.GetBaseException().Message);
            return;
        }

        if (items == null)
        {
            await LogMessageAsync("LLMs.txt: AplicarsoCMSPages — no pages returned");
            return;
        }

        var pages = new List<string>();

        try
        {
            // Expects a JSON array of objects with string properties "t" for title, "u" for
            // relative URL and optional "e" for excerpt. A non-array root or a non-string value
            // throws, and the catch below drops the whole section, including items read before the
            // error.
            using var doc = JsonDocument.Parse(items);

            foreach (var item in doc.RootElement.EnumerateArray())
            {
                if (item.TryGetProperty("t", out var titleProp) &&
                    item.TryGetProperty("u", out var urlProp))
                {
                    var title = titleProp.GetString();
                    var relativeUrl = urlProp.GetString();

                    // Items missing a title or URL are skipped one by one without failing the
                    // section.
                    if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(relativeUrl))
                    {
                        // Same language prefix rule as GetSeNameAsync, applied to the relative URL
                        // from the JSON.
                        var fullUrl = ctx.localizationSettings.SeoFriendlyUrlsForLanguagesEnabled && !string.IsNullOrEmpty(ctx.language.UniqueSeoCode)
                                  ? $"{ctx.baseUrl}/{ctx.language.UniqueSeoCode}/{relativeUrl}"
                                  : ctx.baseUrl + "/" + relativeUrl;

                        var sbp = new System.Text.StringBuilder($"- <NAME>{EscapeHtml(title)}</NAME> : <URL>{fullUrl}</URL>");

                        if (item.TryGetProperty("e", out var excerptProp))
                        {
                            var excerpt = SanitizeHtml(excerptProp.GetString());

                            if (!string.IsNullOrWhiteSpace(excerpt))
                            {
                                sbp.Append($" : <DESCR>{EscapeHtml(Truncate(excerpt, 150))}</DESCR>");
                            }
                        }

                        pages.Add(sbp.ToString());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await LogMessageAsync("LLMs.txt: AplicarsoCMSPages — JSON parse error: " + ex.Message);
            return;
        }

        await LogMessageAsync($"LLMs.txt: AplicarsoCMSPages — {pages.Count} CMS Item added to file");

        // Nothing is written, not even the heading, when no usable item was found.
        if (pages.Count == 0)
        {
            return;
        }

        sb.AppendLine("## CMS PAGES");
        sb.AppendLine();

        foreach (var page in pages)
        {
            sb.AppendLine(page);
        }

        sb.AppendLine();
    }

    protected virtual async Task AppendBlogPostsAsync(
        System.Text.StringBuilder sb,
        StoreContext ctx)
    {
        // Limited to the shared maximum and filtered by language, so the post title is written as
        // stored without a localization lookup.
        var posts = await blogService.GetAllBlogPostsAsync(
            storeId: ctx.store.Id, languageId: ctx.language.Id, pageSize: LLMsTXTGeneratorDefaults.MaxBlogNewsItems);

        await LogMessageAsync($"LLMs.txt: Blog posts — count={posts.Count}");

        if (posts.Any())
        {
            sb.AppendLine("## BLOG POSTS");
            sb.AppendLine();

            foreach (var post in posts)
            {
                // Passes false so the language-specific slug is looked up without requiring two
                // published languages.
                var slug = await GetSeNameAsync("BlogPost", post.Id, ctx, false);

                if (string.IsNullOrEmpty(slug))
                {
                    continue;
                }

                sb.AppendLine($"- <NAME>{EscapeHtml(post.Title)}</NAME> : <URL>{slug}</URL>");
            }

            sb.AppendLine();
        }
    }

    protected virtual async Task AppendNewsItemsAsync(
        System.Text.StringBuilder sb,
        StoreContext ctx)
    {
        // Same limit as blog posts; titles are written as stored, since the reader already filters
        // by language.
        var newsItems = await newsReader.GetPublishedNewsAsync(ctx.language.Id, ctx.store.Id, LLMsTXTGeneratorDefaults.MaxBlogNewsItems);

        await LogMessageAsync($"LLMs.txt: News items — count={newsItems.Count}");

        if (newsItems.Any())
        {
            sb.AppendLine("## NEWS");
            sb.AppendLine();

            foreach (var news in newsItems)
            {
                // Like blog posts, the slug lookup does not require two published languages.
                var slug = await GetSeNameAsync("NewsItem", news.Id, ctx, false);

                if (string.IsNullOrEmpty(slug))
                {
                    continue;
                }

                sb.AppendLine($"- <NAME>{EscapeHtml(news.Title)}</NAME> : <URL>{slug}</URL>");
            }

            sb.AppendLine();
        }
    }
    protected virtual void AppendCustomSection(
        System.Text.StringBuilder sb,
        StoreContext ctx)
    {
        if (string.IsNullOrWhiteSpace(ctx.settings.CustomSection))
        {
            return;
        }

        // Trimmed but not escaped, unlike every other text in the file, so its markup is written
        // exactly as configured.
        sb.AppendLine(ctx.settings.CustomSection.Trim());
        sb.AppendLine();
    }

    #endregion Utility methods
    #endregion Methods

    #region Nested Classes
    /// <summary>
    /// Mutable holder of per-store values shared across languages; GenerateForStoreAsync sets
    /// language before each page set is built.
    /// </summary>
    protected sealed class StoreContext
    {
        public Store store { set; get; }
        public string baseUrl { set; get; }
        public LLMsTXTGeneratorSettings settings { get; set; }
        public LocalizationSettings localizationSettings { get; set; }
        public Currency currency { get; set; }
        public bool pricesIncludeTax { get; set; }
        public Customer customer { get; set; }
        public int maxItemsPerFile { get; set; }
        public Language language { get; set; }

        /// <summary>
        /// URL-safe culture code, e.g. "en-us".
        /// </summary>
        public string cultureToken => language.LanguageCulture.ToLowerInvariant();
    }

    /// <summary>Holds the rendered text of one file group: the header part and the further product pages.</summary>
    protected sealed class PageSet
    {
        /// <summary>
        /// Already HTML-escaped when set, so the further page headers insert it without escaping
        /// again.
        /// </summary>
        public string title { get; set; }

        public string firstPage { get; set; }   //Text of page 1 (header + categories + products + manufacturers + topics + CMS pages + blog + news + tags + custom)

        /// <summary>
        /// Further product pages in order; index 0 is page 2.
        /// </summary>
        public IList<string> content { get; } = new List<string>();

        /// <summary>
        /// Page 1 always exists, so the total is at least one even when no products were found.
        /// </summary>
        public int TotalPages => 1 + content.Count;
    }

    #endregion
}
