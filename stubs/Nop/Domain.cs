// Stand-in for the nopCommerce host (Nop.Core.Domain): the entities and settings that the plug-in reads.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Stores
{
    public interface IStoreMappingSupported
    {
        bool LimitedToStores { get; set; }
    }

    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public int DefaultLanguageId { get; set; }
    }

    public class StoreMapping : BaseEntity
    {
        public string EntityName { get; set; }
        public int EntityId { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    using Nop.Core.Domain.Stores;

    public class Category : BaseEntity, IStoreMappingSupported
    {
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        public bool Published { get; set; } = true;
        public bool LimitedToStores { get; set; }
    }

    public class Manufacturer : BaseEntity, IStoreMappingSupported
    {
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        public bool Published { get; set; } = true;
        public bool LimitedToStores { get; set; }
    }

    public class Product : BaseEntity, IStoreMappingSupported
    {
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public decimal Price { get; set; }
        public decimal TaxRate { get; set; }
        public bool Published { get; set; } = true;
        public bool VisibleIndividually { get; set; } = true;
        public bool LimitedToStores { get; set; }
    }

    public class ProductTag : BaseEntity
    {
        public string Name { get; set; }
        /// <summary>
        /// Here the tagged products are listed on the tag itself; nopCommerce links products and
        /// tags through a separate mapping table.
        /// </summary>
        public List<int> ProductIds { get; set; } = [];
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
    }
}

namespace Nop.Core.Domain.Directory
{
    using Nop.Core.Domain.Stores;

    public class Currency : BaseEntity, IStoreMappingSupported
    {
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Rate starts at 1 here, whereas nopCommerce's Currency has no initializer and starts at
        /// 0.
        /// </summary>
        public decimal Rate { get; set; } = 1;
        public bool Published { get; set; } = true;
        public bool LimitedToStores { get; set; }
    }

    public class CurrencySettings : ISettings
    {
        public int PrimaryStoreCurrencyId { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    using Nop.Core.Domain.Stores;

    public class Language : BaseEntity, IStoreMappingSupported
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public string UniqueSeoCode { get; set; }
        public int DisplayOrder { get; set; }
        public bool Published { get; set; } = true;
        public bool LimitedToStores { get; set; }
    }

    public class LocalizationSettings : ISettings
    {
        public bool SeoFriendlyUrlsForLanguagesEnabled { get; set; }
    }

    public class LocalizedProperty : BaseEntity
    {
        public string LocaleKeyGroup { get; set; }
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Tax
{
    public enum TaxDisplayType
    {
        IncludingTax = 0,
        ExcludingTax = 10
    }

    public class TaxSettings : ISettings
    {
        public TaxDisplayType TaxDisplayType { get; set; }
    }
}

namespace Nop.Core.Domain.Topics
{
    using Nop.Core.Domain.Stores;

    public class Topic : BaseEntity, IStoreMappingSupported
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public bool IncludeInSitemap { get; set; }
        public bool Published { get; set; } = true;
        public int DisplayOrder { get; set; }
        public bool LimitedToStores { get; set; }
    }
}

namespace Nop.Core.Domain.Blogs
{
    using Nop.Core.Domain.Stores;

    public class BlogPost : BaseEntity, IStoreMappingSupported
    {
        public int LanguageId { get; set; }
        public string Title { get; set; }
        public bool LimitedToStores { get; set; }
    }
}

namespace Nop.Core.Domain.Seo
{
    public class UrlRecord : BaseEntity
    {
        public string EntityName { get; set; }
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string Slug { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.ScheduleTasks
{
    public class ScheduleTask : BaseEntity
    {
        public string Name { get; set; }
        public int Seconds { get; set; }
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
    }
}
