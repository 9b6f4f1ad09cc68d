using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator;

/// <summary>
/// Represents LLMs TXT Generator plugin constants
/// </summary>
public static class LLMsTXTGeneratorDefaults
{
    #region Scheduled tasks

    /// <summary>
    /// Represents scheduled task type
    /// </summary>
    public const string TaskType = "MelveVo.Plugin.Misc.LLMsTXTGenerator.LLMsTXTGeneratorTask";

    /// <summary>
    /// Represents scheduled task name
    /// </summary>
    public const string TaskName = "LLMs TXT Generator";

    #endregion

    #region Plugin files constants

    /// <summary>
    /// Represents directory path for LLMs files
    /// </summary>
    public const string LLMsFileDirectory = "files/llmstxt";

    /// <summary>
    /// Represents default LLMs file name
    /// </summary>
    public const string DefaultFileName = "llms.txt";

    /// <summary>
    /// Represents file name pattern for store-specific files
    /// </summary>
    public const string FileNamePattern = "llms_{0}.txt";

    /// <summary>
    /// Represents file name pattern for paginated files
    /// </summary>
    public const string PaginatedFileNamePattern = "llms-{0}.txt";

    /// <summary>
    /// Represents file name pattern for paginated files with language code
    /// </summary>
    public const string PaginatedLanguageFileNamePattern = "llms_{0}-{1}.txt";

    /// <summary>
    /// Represents maximum number of items per file before splitting
    /// </summary>
    public const int DefaultMaxItemsPerFile = 10000;

    /// <summary>
    /// Represents maximum number of blog/news items per file
    /// </summary>
    public const int MaxBlogNewsItems = 50;

    /// <summary>
    /// Represents temporary file extension
    /// </summary>
    public const string TempFileExtension = ".tmp";

    #endregion
}
