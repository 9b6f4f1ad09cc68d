/*
 * Settings class that nopCommerce's setting service loads and saves, with one stored value per
 * property. The plugin's install writes its initial values and uninstall deletes them.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator
{
    public class LLMsTXTGeneratorSettings : ISettings
    {
        public bool Enabled { get; set; }
        public string StoreDescription { get; set; }
        public string CustomSection { get; set; }
        /// <summary>
        /// At install this is set from a defaults constant rather than a literal.
        /// </summary>
        public int MaxItemsPerFile { get; set; }
        public bool IncludeBlogPosts { get; set; }
        public bool IncludeCategories { get; set; }
        public bool IncludeManufacturers { get; set; }
        public bool IncludeNews { get; set; }
        public bool IncludeProducts { get; set; }
        public bool IncludeProductShortDescription { get; set; }
        public bool IncludeProductPrice { get; set; }
        public bool IncludeProductTags { get; set; }
        public bool IncludeTopics { get; set; }
        public bool IncludeCMSPages { get; set; }
        /// <summary>
        /// The stored key is derived from the property name, so renaming this property, lower-case
        /// first letter included, would lose values saved under the old name.
        /// </summary>
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }

    }
}
