/*
 * Scheduled job run by the task scheduler. It first confirms that the plugin is installed, then
 * resolves the generator service and calls CreateFilesAsync once. Any exception is logged rather
 * than rethrown.
 */
using System.Threading.Tasks;
using Nop.Services.Logging;
using Nop.Core.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.ScheduleTasks;
using Nop.Services.Plugins;
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Services;


namespace MelveVo.Plugin.Misc.LLMsTXTGenerator
{
    public class LLMsTXTGeneratorTask : IScheduleTask
    {
        private readonly IPluginService _pluginService;
        
        public LLMsTXTGeneratorTask(IPluginService pluginService)
        {
            _pluginService = pluginService;
        }

        public async Task ExecuteAsync()
        {
            // The lookup uses the plugin's SystemName in InstalledOnly mode, and the early return
            // makes the job a no-op while the plugin is not installed.
            var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            if (pluginDescriptor == null || !pluginDescriptor.Installed)
                return;
            try
            {
                // The service is resolved inside the try block, so a failure to resolve it is also
                // caught and logged.
                var generatorService = EngineContext.Current.Resolve<ILLMsTXTGeneratorService>();
                await generatorService.CreateFilesAsync();
            }
            catch (System.Exception ex)
            {
                // The error is logged and swallowed, so the exception never propagates back to the
                // scheduler.
                var logger = EngineContext.Current.Resolve<ILogger>();
                await logger.ErrorAsync("The Task Scheduler for LLMsTXTGenerator throw an error: ", ex);
            }
        }
    }
}
