/*
 * Serves the plugin's admin settings page, where users edit the generator settings and act on the
 * generated files, the log and the trial period. The GET Configure action loads the settings for
 * the active store scope and adds the generated-file list, the licence data and the per-store
 * override flags. The POST Configure action writes the settings back, clears the setting caches,
 * refreshes the registration and then renders the page again through the GET action. The other
 * actions each do one job through the service, logger or test-data dependency, show a notification
 * and redirect back to Configure. All actions require the manage-settings permission.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Services;
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Models.Admin;
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Logger;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Controllers.Admin;

public class LLMsTXTGeneratorSettingsController : BaseAdminController
{
    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IStoreContext _storeContext;
    private readonly ILLMsTXTGeneratorService _llmsTxtService;
    private readonly TestDataPlugin _testData;
    /// <summary>
    /// Set once from the injected settings when the controller is built, so a showDebugInfo value
    /// saved later in the same request does not change LogMessage for this instance.
    /// </summary>
    private bool _showDebug;
    private readonly ZENDATRALogger _logger;

    public LLMsTXTGeneratorSettingsController(
        ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStoreContext storeContext,
        ILLMsTXTGeneratorService llmsTxtService,
        LLMsTXTGeneratorSettings pluginSettings,
        TestDataPlugin vsn,
        ZENDATRALogger zendatraLogger)
    {
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeContext = storeContext;
        _llmsTxtService = llmsTxtService;
        _testData = vsn;
        _showDebug = pluginSettings.showDebugInfo;
        _logger = zendatraLogger;
    }

    /// <summary>
    /// Both notification helpers default to persisting the message for the next request, which lets
    /// the message survive the RedirectToAction calls that most actions end with.
    /// </summary>
    private void ErrorNotification(string message, bool persistForTheNextRequest = true)
    {
        _notificationService.ErrorNotification(message, persistForTheNextRequest);
    }

    private void SuccessNotification(string message, bool persistForTheNextRequest = true)
    {
        _notificationService.SuccessNotification(message, persistForTheNextRequest);
    }

    /// <summary>
    /// Plain string concatenation with no separator added, so WWW_PATH must already end with
    /// whatever separator the view path needs.
    /// </summary>
    private string GetViewPath(string viewName)
    {
        return PluginConst.WWW_PATH + viewName;
    }

    /// <summary>
    /// Writes to the plugin logger only when debug output was on at construction; otherwise the
    /// message is dropped.
    /// </summary>
    private async Task LogMessage(string message)
    {
        if (_showDebug)
            await _logger.LogMessageAsync(message);
    }

    /// <summary>
    /// Raises an error notification only when the licence message is non-empty, so a null or empty
    /// result shows nothing.
    /// </summary>
    private async Task ShowLicensingError()
    {
        string message =await _testData.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(message))
        {
            ErrorNotification(message);
        }
           
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure()
    {
        //load settings for a chosen store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // A store scope of 0 loads the shared values; a store id loads that store's values,
        // falling back to shared ones where the store has none.
        var llmsTxtSettings = await _settingService.LoadSettingAsync<LLMsTXTGeneratorSettings>(storeScope);
        var model = new ConfigureModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            Enabled = llmsTxtSettings.Enabled,  
            StoreDescription = llmsTxtSettings.StoreDescription,
            CustomSection = llmsTxtSettings.CustomSection,
            IncludeProductShortDescription = llmsTxtSettings.IncludeProductShortDescription,
            IncludeProductPrice = llmsTxtSettings.IncludeProductPrice,
            MaxItemsPerFile = llmsTxtSettings.MaxItemsPerFile,
            IncludeBlogPosts = llmsTxtSettings.IncludeBlogPosts,
            IncludeCategories = llmsTxtSettings.IncludeCategories,
            IncludeManufacturers = llmsTxtSettings.IncludeManufacturers,
            IncludeNews = llmsTxtSettings.IncludeNews,
            IncludeProducts = llmsTxtSettings.IncludeProducts,
            IncludeProductTags = llmsTxtSettings.IncludeProductTags,
            IncludeTopics = llmsTxtSettings.IncludeTopics,
            IncludeCMSPages = llmsTxtSettings.IncludeCMSPages,
            showDebugInfo = llmsTxtSettings.showDebugInfo,
            SerialNumber = llmsTxtSettings.SerialNumber
        };

        // The file list is gathered for the page on each GET request, separately from the
        // settings.
        var generatedFiles = await _llmsTxtService.GetGeneratedFilesAsync();
        model.GeneratedFiles = generatedFiles.Select(f => new LLMsFileInfoModel
        {
            FileName = f.FileName,
            FullUrl = f.FullUrl,
            LastModified = f.LastGenerated,
            FileSizeFormatted = f.FileSizeFormatted,
            StoreName = f.StoreName
        }).ToList();
        // The latest LastGenerated across all files is shown as the last generation date; with no
        // files it is null rather than calling Max on an empty sequence, which would throw.
        model.LastGenerationDate = generatedFiles.Any() ? generatedFiles.Max(f => f.LastGenerated) : null;

        model.LicenseStatus = await _testData.GetLicenseStatusAsync();
        model.StoreUrl = await _testData.GetStoreUrlAsync();
        model.TrialPeriodEnd = _testData.GetTrialPeriodEnd();
        // Override checkboxes apply only when a single store is chosen; with scope 0 they stay at
        // their model defaults because there is nothing to override.
        if(storeScope > 0)
        {
            // Each flag is true when a value stored under this store id exists for that property,
            // which the view uses to mark it as overridden.
            model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.Enabled, storeScope);
            model.StoreDescription_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.StoreDescription, storeScope);
            model.CustomSection_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.CustomSection, storeScope);
            model.IncludeProductShortDescription_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeProductShortDescription, storeScope);
            model.IncludeProductPrice_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeProductPrice, storeScope);
            model.MaxItemsPerFile_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.MaxItemsPerFile, storeScope);
            model.IncludeBlogPosts_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeBlogPosts, storeScope);
            model.IncludeCategories_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeCategories, storeScope);
            model.IncludeManufacturers_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeManufacturers, storeScope);
            model.IncludeNews_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeNews, storeScope);
            model.IncludeProducts_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeProducts, storeScope);
            model.IncludeProductTags_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeProductTags, storeScope);
            model.IncludeTopics_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeTopics, storeScope);
            model.IncludeCMSPages_OverrideForStore =  await _settingService.SettingExistsAsync(llmsTxtSettings, x => x.IncludeCMSPages, storeScope);
        }
        
        // Runs after the model is built, so a licence message is queued alongside any notification
        // already set by a POST that called this action.
        await ShowLicensingError();
        return View(GetViewPath("Configure.cshtml"), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure(ConfigureModel model)
    {
        // Re-runs the GET action, so the page is rebuilt from stored settings and the posted
        // values are not shown back, though ModelState errors still reach the view.
        if (!ModelState.IsValid)
            return await Configure();

        //load settings for a chosen store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The settings are loaded for the current scope first, so any property not copied from the
        // model keeps its stored value when saved.
        var llmsTxtSettings = await _settingService.LoadSettingAsync<LLMsTXTGeneratorSettings>(storeScope);
        llmsTxtSettings.Enabled = model.Enabled;
        llmsTxtSettings.StoreDescription = model.StoreDescription;
        llmsTxtSettings.CustomSection = model.CustomSection;
        llmsTxtSettings.IncludeProductShortDescription = model.IncludeProductShortDescription;
        llmsTxtSettings.IncludeProductPrice = model.IncludeProductPrice;
        llmsTxtSettings.MaxItemsPerFile = model.MaxItemsPerFile;
        llmsTxtSettings.showDebugInfo = model.showDebugInfo;
        // Null or empty becomes an empty string; otherwise surrounding spaces are removed, so "
        // ABC1 " is stored as "ABC1".
        llmsTxtSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
        llmsTxtSettings.IncludeBlogPosts = model.IncludeBlogPosts;
        llmsTxtSettings.IncludeCategories = model.IncludeCategories;
        llmsTxtSettings.IncludeManufacturers = model.IncludeManufacturers;
        llmsTxtSettings.IncludeNews = model.IncludeNews;
        llmsTxtSettings.IncludeProducts = model.IncludeProducts;
        llmsTxtSettings.IncludeProductTags = model.IncludeProductTags;
        llmsTxtSettings.IncludeTopics = model.IncludeTopics;
        llmsTxtSettings.IncludeCMSPages = model.IncludeCMSPages;

        // Debug output and the serial number are always saved with store id 0, so they are shared
        // by all stores whatever scope is active.
        await _settingService.SaveSettingAsync(llmsTxtSettings, x => x.showDebugInfo, 0, false);

        await _settingService.SaveSettingAsync(llmsTxtSettings, x => x.SerialNumber, 0, false);


        // With clearCache false on every write, the caches are cleared once after the loop of
        // saves instead of after each one; the override flag decides whether a store-scoped value
        // is written or removed.
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.StoreDescription, model.StoreDescription_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.CustomSection, model.CustomSection_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeProductShortDescription, model.IncludeProductShortDescription_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeProductPrice, model.IncludeProductPrice_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.MaxItemsPerFile, model.MaxItemsPerFile_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeBlogPosts, model.IncludeBlogPosts_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeCategories, model.IncludeCategories_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeManufacturers, model.IncludeManufacturers_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeNews, model.IncludeNews_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeProducts, model.IncludeProducts_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeProductTags, model.IncludeProductTags_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeTopics, model.IncludeTopics_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(llmsTxtSettings, x => x.IncludeCMSPages, model.IncludeCMSPages_OverrideForStore, storeScope, false);
        // Clears the setting service cache and also removes the all-settings dictionary entry from
        // the static cache, so later reads see the new values.
        await _settingService.ClearCacheAsync();
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
        // The registration refresh runs only after both caches are cleared.
        await _testData.RefreshRegisterAsync();
        SuccessNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.LLMsTXTGenerator.Admin.Configure.SaveSettings.SuccessNotification"));
        // Renders the page directly instead of redirecting, so the reloaded page shows the freshly
        // saved values and the success message.
        return await Configure();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public IActionResult ClearLogFile()
    {
        // The log is cleared synchronously and the user is sent back to the configuration page
        // with no notification.
        _logger.ClearLogFile();
        return RedirectToAction("Configure", "LLMsTXTGeneratorSettings", new { area = AreaNames.ADMIN });
    }
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> GetLogFile()
    {
        // A null result means no log content is available, in which case the user is redirected
        // instead of receiving a file.
        var data = await _logger.ReadAllBytesAsync();
        if(data!=null)
        {
            // The download uses the log file's own name and is served as application/json.
            return File(data, "application/json",Path.GetFileName(_logger.GetLogFilePath()));
        }
        else
        {
            return RedirectToAction("Configure", "LLMsTXTGeneratorSettings", new { area = AreaNames.ADMIN });
        }
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> RegenerateLLMsFiles()
    {
        // Both a false result and a thrown exception produce the error notification; only the
        // exception case appends the exception message.
        try
        {
            bool success = await _llmsTxtService.CreateFilesAsync();
            if (success)
            {
                SuccessNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.LLMsTXTGenerator.Admin.Configure.RegenerateLLMsFiles"));
            }
            else
            {
                ErrorNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.LLMsTXTGenerator.Admin.Configure.RegenerateLLMsFiles.Error"));
            }
        }
        catch (Exception ex)
        {
            ErrorNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.LLMsTXTGenerator.Admin.Configure.RegenerateLLMsFiles.Error") + ": " + ex.Message);
        }

        return RedirectToAction("Configure", "LLMsTXTGeneratorSettings", new { area = AreaNames.ADMIN });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> DeleteLLMsFiles()
    {
        try
        {
            // The delete is synchronous; success is reported whenever it returns without throwing.
            _llmsTxtService.DeleteAllFiles();
            SuccessNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.LLMsTXTGenerator.Admin.Configure.DeleteLLMsFiles"));
        }
        catch (Exception ex)
        {
            ErrorNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.LLMsTXTGenerator.Admin.Configure.DeleteLLMsFiles.Error") + ": " + ex.Message);
        }

        return RedirectToAction("Configure", "LLMsTXTGeneratorSettings", new { area = AreaNames.ADMIN });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> ExtendTrial()
    {
        
        // On failure the debug text is logged only when debug output is on, and one error
        // notification is shown for each reported error; if none are reported, the page shows no
        // message.
        if(!await _testData.RenewTrialPeriodAsync())
        {
            await LogMessage(_testData.GetDebug());
            if(_testData.HasErrors())
            {
                foreach(var message in _testData.GetErrors())
                {
                    ErrorNotification(message);
                }
            }
        }
        else
        {
            SuccessNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.LLMsTXTGenerator.Admin.Configure.ExtendTrial"));
        }
        // Every outcome redirects back to Configure, where the persisted notifications are
        // displayed.
        return RedirectToAction("Configure", "LLMsTXTGeneratorSettings", new { area = AreaNames.ADMIN });
                
    }
}
