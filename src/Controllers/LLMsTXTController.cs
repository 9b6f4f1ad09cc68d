using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Models.Admin;
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;
using Nop.Web.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Controllers;

/// <summary>
/// Serves llms.txt files directly from disk with <c>text/plain</c> content type.
/// </summary>
public class LLMsTXTController : BasePublicController
{
    #region Fields

    private readonly IStoreContext _storeContext;
    private readonly INopFileProvider _fileProvider;
    private readonly ILogger _logger;
    private readonly TestDataPlugin vsn;
    private readonly LLMsTXTGeneratorSettings _settings;

    /// <summary>
    /// Validates the format of a language code.
    /// </summary>
    private static readonly Regex _langCodeRegex = new(@"^[a-z]{2}(-[a-z]{2})?$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="LLMsTXTController"/> class.
    /// </summary>
    /// <param name="storeContext">Provides access to the current store context.</param>
    /// <param name="fileProvider">Provides services for reading the file system.</param>
    /// <param name="logger">Provides services for managing log entries.</param>
    public LLMsTXTController(IStoreContext storeContext,
        INopFileProvider fileProvider,
        ILogger logger, TestDataPlugin vsn, LLMsTXTGeneratorSettings settings)
    {
        _storeContext = storeContext;
        _fileProvider = fileProvider;
        _logger = logger;
        this.vsn = vsn;
        _settings = settings;
    }

    #endregion

    #region Actions

    /// <summary>
    /// Returns an llms.txt file from the files directory of the current store.
    /// </summary>
    [CheckAccessClosedStore(true)]
    [CheckLanguageSeoCode(true)]
    public virtual async Task<IActionResult> LLMsFile(string? lang = null, int? page = null)
    {
        if (!_settings.Enabled)
            return NotFound();

        // Check license status
        LicenseStatus status;
        try
        {
            status = await vsn.GetLicenseStatusAsync();
        }
        catch (Exception ex)
        {
            try { await _logger.ErrorAsync(ex.Message, ex); } catch { }
            return NotFound();
        }

        if (status == LicenseStatus.Expired || status == LicenseStatus.TrialExpired)
            return NotFound();

        try
        {
            lang = lang?.ToLowerInvariant();

            if (!string.IsNullOrEmpty(lang) && !_langCodeRegex.IsMatch(lang))
                return NotFound();

            var store = await _storeContext.GetCurrentStoreAsync();

            var pageFile = LLMsTXTGeneratorService.PageFileName(string.IsNullOrEmpty(lang) ? null : lang, page ?? 1);

            var filePath = _fileProvider.Combine(_fileProvider.GetAbsolutePath(LLMsTXTGeneratorDefaults.LLMsFileDirectory), $"store-{store.Id}", pageFile );

            // Security: ensure resolved path is inside the files directory (no traversal)
            var baseDir      = System.IO.Path.GetFullPath(_fileProvider.GetAbsolutePath(LLMsTXTGeneratorDefaults.LLMsFileDirectory));
            var resolvedPath = System.IO.Path.GetFullPath(filePath);
            if (!resolvedPath.StartsWith(baseDir + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                return NotFound();

            if (!_fileProvider.FileExists(resolvedPath))
                return NotFound();

            return PhysicalFile(resolvedPath, "text/plain; charset=utf-8");
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"Error serving llms.txt for lang '{lang}', page '{page}'", ex);
            return StatusCode(503);
        }
    }

    #endregion
}
