/*
 * Reads page data from a separately installed CMS plugin without a compile-time reference to it.
 * It finds the plugin descriptor by system name, looks up the export interface by full type name
 * in that plugin's assembly, picks a method taking two ints, resolves the service from the
 * engine's container and invokes it. Each failed lookup returns null instead of throwing, while
 * exceptions raised inside the invoked method are not caught here.
 */
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Seo;
using System.Reflection;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Services
{
    public class CMSManagerAdapter
    {
        /// <summary>
        /// All three names must match the other plugin's code exactly, because they are compared as
        /// strings at runtime.
        /// </summary>
        private const string CmsSystemName = "MelveVo.CMSManager";
        private const string ExportServiceTypeName = "MelveVo.Plugin.Misc.CMSManager.Services.ILLMsTXTExportService";
        private const string ExportMethodName = "GetPagesForLLMsTXTAsync";

        private readonly IPluginService _pluginService;

        public CMSManagerAdapter(IPluginService pluginService)
        {
            _pluginService = pluginService;
        }

        /// <summary>
        /// Возвращает JSON страниц из CMS Manager через reflection вызов метода из его assembly.
        /// </summary>
        public virtual async Task<string?> TryGetPagesJsonAsync(int storeId, int languageId)
        {
            var descriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(CmsSystemName);
            if (descriptor == null || !descriptor.Installed || descriptor.ReferencedAssembly == null)
                return null;

            // throwOnError false turns a missing type into null, so it falls to the null check.
            var serviceType = descriptor.ReferencedAssembly.GetType(ExportServiceTypeName, throwOnError: false);
            if (serviceType == null)
                return null;

            var method = serviceType.GetMethod(ExportMethodName, new[] { typeof(int), typeof(int) });
            // This check makes the cast at the return safe: a method returning plain Task or
            // another type is rejected here.
            if (method == null || !typeof(Task<string>).IsAssignableFrom(method.ReturnType))
                return null;

            var svc = EngineContext.Current.Resolve(serviceType);
            if (svc == null)
                return null;

            // Arguments go in declared parameter order, storeId then languageId, and the awaited
            // JSON string may itself be null.
            return await (Task<string>)method.Invoke(svc, new object[] { storeId, languageId })!;
        }
    }
}
