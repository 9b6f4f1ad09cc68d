/*
 * Holds the plugin's English admin strings in one dictionary keyed by resource name and hands the
 * whole set to the host's localization service. InstallAsync adds or updates every entry and
 * UnInstallAsync deletes the same keys. Both resolve the service from EngineContext.Current at
 * call time, so the engine must have been created before either is called.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator
{
    /// <summary>
    /// Locale resources of the plugin (English)
    /// </summary>
    public static class InstallLocaleResources
    {
        /// <summary>
        /// A key is a prefix plus a suffix: setting labels use SettingsPrefix and configure-page
        /// notifications use ConfigurePrefix. For example, SettingsPrefix + "MaxItemsPerFile" gives
        /// "Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.MaxItemsPerFile".
        /// </summary>
        private const string SettingsPrefix = "Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.";
        private const string ConfigurePrefix = "Plugins.MelveVo.LLMsTXTGenerator.Admin.Configure.";

        /// <summary>
        /// This one dictionary drives both install and uninstall, so an entry added here is also
        /// removed on uninstall. With the indexer initializer form, a repeated key keeps its last
        /// value instead of throwing.
        /// </summary>
        private static readonly Dictionary<string, string> _resources = new()
        {
            [SettingsPrefix + "Enabled"] = "Enabled",
            [SettingsPrefix + "StoreDescription"] = "Store description",
            [SettingsPrefix + "CustomSection"] = "Custom section",
            [SettingsPrefix + "IncludeProductShortDescription"] = "Include product short description",
            [SettingsPrefix + "IncludeProductPrice"] = "Include product price",
            [SettingsPrefix + "MaxItemsPerFile"] = "Maximum items per file",
            [SettingsPrefix + "IncludeBlogPosts"] = "Include blog posts",
            [SettingsPrefix + "IncludeCategories"] = "Include categories",
            [SettingsPrefix + "IncludeManufacturers"] = "Include manufacturers",
            [SettingsPrefix + "IncludeNews"] = "Include news",
            [SettingsPrefix + "IncludeProducts"] = "Include products",
            [SettingsPrefix + "IncludeProductTags"] = "Include product tags",
            [SettingsPrefix + "IncludeTopics"] = "Include topics",
            [SettingsPrefix + "IncludeCMSPages"] = "Include CMS pages",
            [SettingsPrefix + "showDebugInfo"] = "Show debug info",
            [SettingsPrefix + "SerialNumber"] = "Serial number",
            [SettingsPrefix + "StoreUrl"] = "Store URL",
            [ConfigurePrefix + "SaveSettings.SuccessNotification"] = "The settings have been saved.",
            [ConfigurePrefix + "RegenerateLLMsFiles"] = "The llms.txt files have been regenerated.",
            [ConfigurePrefix + "RegenerateLLMsFiles.Error"] = "The llms.txt files could not be regenerated",
            [ConfigurePrefix + "DeleteLLMsFiles"] = "The llms.txt files have been deleted.",
            [ConfigurePrefix + "DeleteLLMsFiles.Error"] = "The llms.txt files could not be deleted",
            [ConfigurePrefix + "ExtendTrial"] = "The trial period has been extended."
        };

        public static async Task InstallAsync()
        {
            // Because the call adds or updates, running install again over existing resources
            // overwrites their text rather than failing.
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(_resources);
        }

        public static async Task UnInstallAsync(string folder)
        {
            await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocaleResourcesAsync(_resources.Keys.ToList());
        }
    }
}
