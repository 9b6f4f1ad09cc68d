namespace MelveVo.Plugin.Misc.LLMsTXTGenerator
{
    public static class PluginConst
    {
        /// <summary>
        /// Folder of the plugin's views
        /// </summary>
        public const string WWW_PATH = "~/Plugins/Misc.LLMsTXTGenerator/Views/";
    }
}
