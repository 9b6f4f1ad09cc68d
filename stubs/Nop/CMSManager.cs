// Stand-in for the other plug-in "MelveVo.CMSManager": the export service that the LLMs TXT Generator
// finds by name in the assembly of that plug-in's descriptor.
using System.Text.Json;
using Nop.Data;

namespace MelveVo.Plugin.Misc.CMSManager.Services
{
    public class CmsPage : Nop.Core.BaseEntity
    {
        public int StoreId { get; set; }
        public int LanguageId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string Excerpt { get; set; }
    }

    public interface ILLMsTXTExportService
    {
        Task<string> GetPagesForLLMsTXTAsync(int storeId, int languageId);
    }

    public class LLMsTXTExportService : ILLMsTXTExportService
    {
        private readonly NopData _data;

        public LLMsTXTExportService(NopData data) => _data = data;

        /// <summary>
        /// The pages of that store and language as a JSON array of { "t": title, "u": relative URL, "e": excerpt }
        /// </summary>
        public Task<string> GetPagesForLLMsTXTAsync(int storeId, int languageId) =>
            Task.FromResult(JsonSerializer.Serialize(_data.Table<CmsPage>()
                .Where(p => p.StoreId == storeId && p.LanguageId == languageId)
                .Select(p => new { t = p.Title, u = p.Url, e = p.Excerpt })));
    }
}
