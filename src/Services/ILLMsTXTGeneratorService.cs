using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Services;

/// <summary>
/// Represents LLMs TXT Generator service
/// </summary>
public interface ILLMsTXTGeneratorService
{
    /// <summary>
    /// Create files
    /// </summary>
    /// <returns>
    /// The asynchronous task whose result contains the result of operation
    /// </returns>
    Task<bool> CreateFilesAsync();

    /// <summary>
    /// Get generated files
    /// </summary>
    /// <returns>
    /// The asynchronous task whose result contains the list of generated files
    /// </returns>
    Task<IList<LLMsFileInfo>> GetGeneratedFilesAsync();

    /// <summary>
    /// Delete all plugin files
    /// </summary>
    void DeleteAllFiles();
}
