/*
 * Holds the name, URL, path, timestamp, size and store of one generated llms.txt file, and turns
 * the byte count into a readable size.
 */
using Nop.Core.Domain.Localization;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Services
{
    /// <summary>
    /// Information about generated llms.txt file
    /// </summary>
    public class LLMsFileInfo
    {
        public string FileName { get; set; }
        public string FullUrl { get; set; }
        public string PhysicalPath { get; set; }
        public DateTime LastGenerated { get; set; }
        public long FileSizeBytes { get; set; }
        /// <summary>
        /// Each branch divides by the unit below the next threshold. For example, 1536 bytes gives
        /// "1.5 KB" and 500 gives "500 B". Negative values fall into the bytes branch, and the
        /// decimal separator follows the current culture.
        /// </summary>
        public string FileSizeFormatted
        {
            get
            {
                if (FileSizeBytes < 1024)
                    return $"{FileSizeBytes} B";
                if (FileSizeBytes < 1024 * 1024)
                    return $"{FileSizeBytes / 1024.0:F1} KB";
                if (FileSizeBytes < 1024 * 1024 * 1024)
                    return $"{FileSizeBytes / (1024.0 * 1024):F1} MB";
                return $"{FileSizeBytes / (1024.0 * 1024 * 1024):F1} GB";
            }
        }
        public int StoreId { get; set; }
        public string StoreName { get; set; }
    }
}
