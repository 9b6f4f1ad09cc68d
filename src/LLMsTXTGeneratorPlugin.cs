/*
 * Integrates the plugin with nopCommerce's install lifecycle and admin. Install writes initial
 * settings and registers a daily scheduled task. Update only reinstalls locale resources.
 * Uninstall removes the locale resources, the task and the settings. Each lifecycle method calls
 * its base implementation last, after the plugin's own steps.
 */
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Logger;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator
{
    public class LLMsTXTGeneratorPlugin : BasePlugin, IMiscPlugin
    {
        private readonly ISettingService _settingService;
        private readonly IWebHelper _webHelper;

        public LLMsTXTGeneratorPlugin(ISettingService settingService, IWebHelper webHelper)
        {
            _settingService = settingService;
            _webHelper = webHelper;
        }

        public override string GetConfigurationPageUrl()
        {
            // The admin route is appended directly to the store location with no separator added,
            // so the result depends on how that value ends.
            return $"{_webHelper.GetStoreLocation()}Admin/LLMsTXTGeneratorSettings/Configure";
        }

        public override async Task InstallAsync()
        {
            await InstallLocaleResources.InstallAsync();
            // All settings are saved in one call, so a fresh install always starts from these
            // values rather than from any partial earlier state.
            await _settingService.SaveSettingAsync(new LLMsTXTGeneratorSettings
            {
                Enabled = true,
                StoreDescription = "",
                CustomSection = "",
                IncludeProductShortDescription = true,
                IncludeProductPrice = false,
                MaxItemsPerFile = LLMsTXTGeneratorDefaults.DefaultMaxItemsPerFile,
                IncludeBlogPosts = false,
                IncludeCategories = true,
                IncludeManufacturers = true,
                IncludeNews = false,
                IncludeProducts = true,
                IncludeProductTags = false,
                IncludeTopics = true,
                IncludeCMSPages = false,
                SerialNumber = "",
                showDebugInfo = false
            });
            // The schedule task service is resolved from the engine container at install time
            // instead of being injected through the constructor.
            var scheduleTaskService = EngineContext.Current.Resolve<Nop.Services.ScheduleTasks.IScheduleTaskService>();
            var plugintask = await scheduleTaskService.GetTaskByTypeAsync(LLMsTXTGeneratorDefaults.TaskType);

            // Looking the task up by type first means a reinstall does not insert a second task of
            // the same type.
            if (plugintask == null)
            {
                // The interval is 24 × 60 × 60 = 86400 seconds, so the task runs once a day, and
                // StopOnError false keeps it scheduled after a failed run.
                await scheduleTaskService.InsertTaskAsync(new Nop.Core.Domain.ScheduleTasks.ScheduleTask
                {
                  Name = "MelveVo.LLMsTXTGenerator generate all files",
                  Seconds = 24 * 60 * 60,
                  Type = LLMsTXTGeneratorDefaults.TaskType,
                  Enabled = true,
                  StopOnError = false
                });
            }
            await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            await InstallLocaleResources.InstallAsync();
            await base.UpdateAsync(currentVersion, targetVersion);
        }

        public override async Task UninstallAsync()
        {
            // The folder name from PluginLog is passed so that the matching locale resources can
            // be removed.
            await InstallLocaleResources.UnInstallAsync(PluginLog.Folder);
            var scheduleTaskService = EngineContext.Current.Resolve<Nop.Services.ScheduleTasks.IScheduleTaskService>();
            var plugintask = await scheduleTaskService.GetTaskByTypeAsync(LLMsTXTGeneratorDefaults.TaskType);
            // The task is deleted only when it is found, so uninstall still completes if it was
            // already removed.
            if (plugintask != null)
                await scheduleTaskService.DeleteTaskAsync(plugintask);
            // Deletes every stored value of the settings class, so a later install reseeds them
            // from the defaults in InstallAsync.
            await _settingService.DeleteSettingAsync<LLMsTXTGeneratorSettings>();
            await base.UninstallAsync();
        }

    }
}
