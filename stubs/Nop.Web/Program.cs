// Stand-in for the nopCommerce host: a short MVC program that loads the plug-in the way the store does
// (plugin.json, INopStartup, IRouteProvider, settings, event consumers, controllers and views), keeps the store's
// data in memory (read from the JSON file that the setting DataFile names) and offers the admin actions
// that reach the plug-in.
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using MelveVo.Plugin.Misc.CMSManager.Services;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Blogs;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Services.Topics;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Mvc.Routing;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
var data = new NopData(Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["DataFile"]));

void AddStandIn<T>(params Type[] contracts) where T : class
{
    services.AddSingleton<T>();
    foreach (var contract in contracts)
        services.AddSingleton(contract, sp => sp.GetRequiredService<T>());
}

services.AddHttpContextAccessor();
services.AddSingleton(data);
services.AddSingleton(typeof(IRepository<>), typeof(EntityRepository<>));
AddStandIn<NopFileProvider>(typeof(INopFileProvider));
AddStandIn<WebStoreContext>(typeof(IStoreContext), typeof(IWebHelper));
AddStandIn<NoCacheManager>(typeof(IStaticCacheManager));
AddStandIn<SettingService>(typeof(ISettingService));
AddStandIn<LocalizationService>(typeof(ILocalizationService), typeof(ILanguageService));
AddStandIn<UrlRecordService>(typeof(IUrlRecordService));
AddStandIn<StoreService>(typeof(IStoreService), typeof(IStoreMappingService));
AddStandIn<CatalogService>(typeof(ICategoryService), typeof(IProductService), typeof(IManufacturerService), typeof(IProductTagService));
AddStandIn<PriceService>(typeof(IPriceCalculationService), typeof(IPriceFormatter), typeof(ITaxService), typeof(ICurrencyService));
AddStandIn<ContentService>(typeof(ITopicService), typeof(IBlogService));
AddStandIn<CustomerService>(typeof(ICustomerService));
AddStandIn<PluginService>(typeof(IPluginService));
AddStandIn<ScheduleTaskService>(typeof(IScheduleTaskService));
AddStandIn<Nop.Services.Logging.ConsoleLogger>(typeof(Nop.Services.Logging.ILogger));
AddStandIn<NotificationService>(typeof(INotificationService));
AddStandIn<LLMsTXTExportService>(typeof(ILLMsTXTExportService));

// the plug-in, as the store loads it
var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "plugin.json")));
var recorded = data.Table<PluginDescriptor>().FirstOrDefault(d => d.SystemName == descriptor.SystemName);
data.Table<PluginDescriptor>().Remove(recorded);
data.Table<PluginDescriptor>().Add(descriptor);
descriptor.Installed = recorded?.Installed == true;
foreach (var plugin in data.Table<PluginDescriptor>().Where(d => !string.IsNullOrEmpty(d.FileName)))
    plugin.ReferencedAssembly = Assembly.Load(Path.GetFileNameWithoutExtension(plugin.FileName));
var pluginTypes = descriptor.ReferencedAssembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
IEnumerable<T> Instances<T>() => pluginTypes.Where(typeof(T).IsAssignableFrom).Select(t => (T)Activator.CreateInstance(t));

var startups = Instances<INopStartup>().OrderBy(s => s.Order).ToList();
foreach (var startup in startups)
    startup.ConfigureServices(services, builder.Configuration);
foreach (var type in pluginTypes.Where(typeof(ISettings).IsAssignableFrom))
    services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>()
        .LoadSettingAsync(type, sp.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().Result.Id).Result);
foreach (var type in pluginTypes)
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, type);
services.AddControllersWithViews().AddApplicationPart(descriptor.ReferencedAssembly);

var app = builder.Build();
EngineContext.Create(app.Services);
foreach (var startup in startups)
    startup.Configure(app);
app.UseStaticFiles();
app.UseRouting();
foreach (var routeProvider in Instances<IRouteProvider>().OrderByDescending(p => p.Priority))
    routeProvider.RegisterRoutes(app);
app.MapControllerRoute("areaRoute", "{area:exists}/{controller}/{action=Index}/{id?}");

IPlugin CreatePlugin(IServiceProvider serviceProvider, PluginDescriptor plugin) =>
    (IPlugin)ActivatorUtilities.CreateInstance(serviceProvider, plugin.PluginType);

// The stub runs InstallAsync or UninstallAsync at once and flips Installed in memory, whereas
// nopCommerce marks the plugin and completes the change on the next application restart.
async Task<IResult> SetInstalledAsync(IServiceProvider serviceProvider, string systemName, bool install)
{
    var plugin = data.Table<PluginDescriptor>().FirstOrDefault(d => d.SystemName == systemName);
    if (plugin?.PluginType == null || plugin.Installed == install)
        return Results.BadRequest($"{systemName} is not a plug-in that can be {(install ? "installed" : "uninstalled")} now");
    var instance = CreatePlugin(serviceProvider, plugin);
    await (install ? instance.InstallAsync() : instance.UninstallAsync());
    plugin.Installed = install;
    return Results.Text($"{systemName} {(install ? "installed" : "uninstalled")}");
}

// These admin endpoints answer GET and POST with no sign-in or permission check, whereas the
// nopCommerce admin area requires an administrator.
void MapAdmin(string pattern, Delegate handler) => app.MapMethods(pattern, ["GET", "POST"], handler);

MapAdmin("/Admin/Plugin/Install", (string systemName, HttpContext http) => SetInstalledAsync(http.RequestServices, systemName, true));
MapAdmin("/Admin/Plugin/Uninstall", (string systemName, HttpContext http) => SetInstalledAsync(http.RequestServices, systemName, false));
MapAdmin("/Admin/Plugin/List", (HttpContext http) => Results.Content(string.Concat(data.Table<PluginDescriptor>().Select(d =>
    $"<p>{HtmlEncoder.Default.Encode(d.SystemName)}: {(d.Installed ? "installed" : "not installed")}" + (d.Installed && d.PluginType != null
        ? $" <a href=\"{CreatePlugin(http.RequestServices, d).GetConfigurationPageUrl()}\">Configure</a>" : "") + "</p>")),
    "text/html"));
MapAdmin("/Admin/Setting/ChangeStoreScopeConfiguration", (int storeId, string returnUrl) =>
{
    // The chosen scope is global to the process here rather than stored per admin customer as in
    // nopCommerce.
    data.ActiveStoreScope = storeId;
    return Results.LocalRedirect(string.IsNullOrEmpty(returnUrl) ? "/Admin/LLMsTXTGeneratorSettings/Configure" : returnUrl);
});
MapAdmin("/Admin/ScheduleTask/RunTask", async (string type, HttpContext http) =>
{
    var task = await http.RequestServices.GetRequiredService<IScheduleTaskService>().GetTaskByTypeAsync(type);
    var taskType = task == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(task.Type)).FirstOrDefault(t => t != null);
    if (taskType == null)
        return Results.NotFound($"No scheduled task of type {type}");
    await ((IScheduleTask)ActivatorUtilities.CreateInstance(http.RequestServices, taskType)).ExecuteAsync();
    return Results.Text($"{task.Name} ran");
});
MapAdmin("/Admin/Common/Warnings", async (HttpContext http) =>
{
    var warnings = new SystemWarningCreatedEvent();
    foreach (var consumer in http.RequestServices.GetServices<IConsumer<SystemWarningCreatedEvent>>())
        await consumer.HandleEventAsync(warnings);
    return Results.Content(string.Concat(warnings.SystemWarnings.Select(w =>
        $"<p>{w.Level}: {(w.DontEncode ? w.Text : HtmlEncoder.Default.Encode(w.Text))}</p>")), "text/html");
});

using (var scope = app.Services.CreateScope())
{
    if (!descriptor.Installed)
        await SetInstalledAsync(scope.ServiceProvider, descriptor.SystemName, true);
    else if (recorded.Version != descriptor.Version)
        await CreatePlugin(scope.ServiceProvider, descriptor).UpdateAsync(recorded.Version, descriptor.Version);
}

app.Run();

public partial class Program
{
}
