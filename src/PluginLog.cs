/*
 * Static identifier values for the plugin. The task uses SystemName to find the plugin descriptor,
 * and uninstall passes Folder when removing locale resources.
 */
using System;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator
{
    public static class PluginLog
    {
        public static string SystemName { get; } = "MelveVo.LLMsTXTGenerator";
        public static string SystemName2 { get; } = "MelveVo.Schedule.LLMsTXTGenerator";
        public static string SystemName2All { get; } = "MelveVo.Schedule.LLMsTXTGeneratorAll";
        public static string SystemName3 { get; } = "MelveVo.LLMsTXTGenerator.Records";
        public static string Folder { get; } = "LLMsTXTGenerator";
        public static DateTime NopCommerceReleaseDate { get; } = new DateTime(2026, 10, 27);
    }
}
