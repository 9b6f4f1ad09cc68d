/*
 * Each time the admin system warnings are built, asks the plugin for a licence message and, if one
 * comes back, adds it as a warning whose text begins with the plugin's system name.
 */
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly TestDataPlugin _plugin;

        public SystemWarningCreatedEventConsumer(TestDataPlugin plugin)
        {
            _plugin = plugin;
        }

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            var validationMessage = await _plugin.GetMessageAboutLicenceAsync();
            if (string.IsNullOrEmpty(validationMessage))
                return;

            // With DontEncode set, markup in the message is shown as it stands rather than
            // HTML-escaped.
            eventMessage.SystemWarnings.Add(new SystemWarningModel()
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = $"{PluginLog.SystemName} {validationMessage}",
                DontEncode = true
            });
        }
    }
}
