/*
 * Reads published news items, but only when a plugin descriptor with the news system name is
 * found. It filters by language, store mapping, published flag and the start and end date window.
 * Results are sorted newest first, and one page is returned.
 */
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Domain;
using Nop.Data;
using Nop.Services.Plugins;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Services;

public class NopNewsReader
{
    private const string PLUGIN_SYSTEM_NAME = "Misc.News";

    private readonly IPluginService _pluginService;
    private readonly IRepository<NewsItem> _newsItemRepository;
    private readonly IStoreMappingService _storeMappingService;

    public NopNewsReader(
        IPluginService pluginService,
        IRepository<NewsItem> newsItemRepository,
        IStoreMappingService storeMappingService)
    {
        _pluginService = pluginService;
        _newsItemRepository = newsItemRepository;
        _storeMappingService = storeMappingService;
    }


    public virtual async Task<bool> IsAvailableAsync()
    {
        var plugin = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PLUGIN_SYSTEM_NAME);
        return plugin is not null;
    }

    public virtual async Task<IList<NewsItem>> GetPublishedNewsAsync(int languageId, int storeId, int pageSize)
    {
        // Returns an empty list without querying when the news plugin is absent.
        if (!await IsAvailableAsync())
            return [];
  
        return await _newsItemRepository.GetAllPagedAsync(async query =>
        {
            // A languageId of 0 or less applies no language filter.
            if (languageId > 0)
                query = query.Where(m => languageId == m.LanguageId);

            query = await _storeMappingService.ApplyStoreMapping(query, storeId);

            var utcNow = DateTime.UtcNow;

            query = query.Where(m => m.Published);
            // A missing start or end date counts as no bound. For example, an item with no start
            // date and an end date of yesterday passes this filter but is removed by the next one.
            query = query.Where(m => !m.StartDateUtc.HasValue || m.StartDateUtc <= utcNow);
            query = query.Where(m => !m.EndDateUtc.HasValue || m.EndDateUtc >= utcNow);

            // Items without a start date are sorted by their creation date instead.
            query = query.OrderByDescending(m => m.StartDateUtc ?? m.CreatedOnUtc);

            return query;
        }, 0, pageSize);
    }
}
