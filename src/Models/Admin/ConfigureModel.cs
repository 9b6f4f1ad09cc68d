/*
 * Holds the admin configuration page's settings for the LLMsTXT Generator plugin, together with
 * read-only status shown on that page. Most settings have a matching bool whose name ends in
 * _OverrideForStore, and ActiveStoreScopeConfiguration carries the store scope those flags are
 * paired with. Display labels come from localization resource keys through NopResourceDisplayName.
 * The license, trial, generated-file and last-generation members describe plugin state rather than
 * editable settings, and HasGeneratedFiles is computed from GeneratedFiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Models.Admin;

/// <summary>
/// Represents configuration model for LLMsTXT Generator plugin
/// </summary>
public record ConfigureModel : BaseNopModel
{
    /// <summary>
    /// A new instance starts with an empty GeneratedFiles list, so HasGeneratedFiles returns false
    /// instead of failing on a null collection.
    /// </summary>
    public ConfigureModel()
    {
        // HasGeneratedFiles reads GeneratedFiles.Count, so it relies on this list being non-null.
        GeneratedFiles = [];
    }

    #region Properties

    /// <summary>
    /// The per-setting _OverrideForStore flags below are interpreted against this scope value.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.Enabled")]
    public bool Enabled { get; set; }
    /// <summary>
    /// Each _OverrideForStore flag pairs with the setting just above it only by its name suffix, so
    /// renaming a setting means renaming its flag to keep them matched.
    /// </summary>
    public bool Enabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.StoreDescription")]
    public string StoreDescription { get; set; }
    public bool StoreDescription_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.CustomSection")]
    public string CustomSection { get; set; }
    public bool CustomSection_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeProductShortDescription")]
    public bool IncludeProductShortDescription { get; set; }
    public bool IncludeProductShortDescription_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeProductPrice")]
    public bool IncludeProductPrice { get; set; }
    public bool IncludeProductPrice_OverrideForStore { get; set; }

    /// <summary>
    /// Model validation rejects values outside 1 to 100000, so zero or a negative count fails
    /// validation instead of reaching the settings.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.MaxItemsPerFile")]
    [Range(1, 100000)]
    public int MaxItemsPerFile { get; set; }
    public bool MaxItemsPerFile_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeBlogPosts")]
    public bool IncludeBlogPosts { get; set; }
    public bool IncludeBlogPosts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeCategories")]
    public bool IncludeCategories { get; set; }
    public bool IncludeCategories_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeManufacturers")]
    public bool IncludeManufacturers { get; set; }
    public bool IncludeManufacturers_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeNews")]
    public bool IncludeNews { get; set; }
    public bool IncludeNews_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeProducts")]
    public bool IncludeProducts { get; set; }
    public bool IncludeProducts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeProductTags")]
    public bool IncludeProductTags { get; set; }
    public bool IncludeProductTags_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeTopics")]
    public bool IncludeTopics { get; set; }
    public bool IncludeTopics_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.IncludeCMSPages")]
    public bool IncludeCMSPages { get; set; }
    public bool IncludeCMSPages_OverrideForStore { get; set; }

    /// <summary>
    /// This flag has no _OverrideForStore partner, and neither do SerialNumber and StoreUrl, so the
    /// model carries no store-override flag for these three.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    /// <summary>
    /// SerialNumber and StoreUrl are plain strings with no validation attribute here, so empty or
    /// null values pass model validation.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.SerialNumber")]
    public string SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.LLMsTXTGenerator.Settings.StoreUrl")]
    public string StoreUrl { get; set; }

    /// <summary>
    /// Current license status
    /// </summary>
    public LicenseStatus LicenseStatus { get; set; }

    /// <summary>
    /// Trial period end date (formatted for display)
    /// </summary>
    public string TrialPeriodEnd { get; set; }

    /// <summary>
    /// List of generated files
    /// </summary>
    public IList<LLMsFileInfoModel> GeneratedFiles { get; set; }

    /// <summary>
    /// Last generation date
    /// </summary>
    public DateTime? LastGenerationDate { get; set; }

    /// <summary>
    /// Has any generated files
    /// </summary>
    public bool HasGeneratedFiles => GeneratedFiles.Count > 0;

    #endregion
}
