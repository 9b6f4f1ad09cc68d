using Nop.Core;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Domain;

/// <summary>
/// Represents a news item of the Misc.News plugin
/// </summary>
public class NewsItem : BaseEntity, IStoreMappingSupported
{
    public int LanguageId { get; set; }
    public string Title { get; set; }
    public bool Published { get; set; }
    public DateTime? StartDateUtc { get; set; }
    public DateTime? EndDateUtc { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public bool LimitedToStores { get; set; }
}
