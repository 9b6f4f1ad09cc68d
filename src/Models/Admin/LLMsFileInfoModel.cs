/*
 * Carries one generated llms.txt file's name, URL, last-modified time, size as text and store
 * name, with no logic of its own.
 */
namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Models.Admin;

/// <summary>
/// Describes a generated llms.txt file.
/// </summary>
public record LLMsFileInfoModel
{
    public string FileName { get; set; }

    public string FullUrl { get; set; }

    public DateTime LastModified { get; set; }

    public string FileSizeFormatted { get; set; }

    public string StoreName { get; set; }
}
