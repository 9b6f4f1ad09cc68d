// Stand-in for the nopCommerce host (Nop.Core): only the types and members that the plug-in calls.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IPagedList<T> : IList<T>
    {
        int TotalCount { get; }
        int TotalPages { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> source, int pageIndex, int pageSize)
        {
            TotalCount = source.Count;
            TotalPages = TotalCount / pageSize + (TotalCount % pageSize > 0 ? 1 : 0);
            AddRange(source.Skip(pageIndex * pageSize).Take(pageSize));
        }

        public int TotalCount { get; }
        public int TotalPages { get; }
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    /// <summary>
    /// The current store is the one whose URL names the request's host; the admin store scope is kept in the data
    /// </summary>
    public class WebStoreContext : IStoreContext, IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly NopData _data;

        public WebStoreContext(IHttpContextAccessor httpContextAccessor, NopData data)
        {
            _httpContextAccessor = httpContextAccessor;
            _data = data;
        }

        public Task<Store> GetCurrentStoreAsync()
        {
            var host = _httpContextAccessor.HttpContext?.Request.Host.Host;
            var stores = _data.Table<Store>();
            // Each store is matched by the host of its Url, whereas nopCommerce matches the
            // request host against the store's Hosts list. Both fall back to the first store.
            return Task.FromResult(stores.FirstOrDefault(s => host != null && s.Url != null
                && new Uri(s.Url).Host.Equals(host, StringComparison.OrdinalIgnoreCase)) ?? stores.FirstOrDefault());
        }

        /// <summary>
        /// One scope is shared by every admin and kept in the common data, whereas nopCommerce
        /// stores it per customer and returns 0 when there is only one store.
        /// </summary>
        public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(_data.ActiveStoreScope);

        public string GetStoreLocation()
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            return request == null ? "/" : $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key) => Key = key;

        public string Key { get; }
    }

    public interface IStaticCacheManager
    {
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
    }

    /// <summary>
    /// Nothing is cached here: the data is read live
    /// </summary>
    public class NoCacheManager : IStaticCacheManager
    {
        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters) => Task.CompletedTask;
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; private set; }

        public static void Create(IServiceProvider services) => Current = new NopEngine(services);
    }

    /// <summary>
    /// Resolves from the current request's scope, else from the root container
    /// </summary>
    public class NopEngine
    {
        private readonly IServiceProvider _services;

        public NopEngine(IServiceProvider services) => _services = services;

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type) =>
            (_services.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? _services).GetService(type);
    }

    public interface INopFileProvider
    {
        string Combine(params string[] paths);
        string GetAbsolutePath(params string[] paths);
        string MapPath(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        void DeleteDirectory(string path);
        string[] GetFiles(string directoryPath, string searchPattern = "", bool topDirectoryOnly = true);
        string GetFileName(string path);
        bool FileExists(string filePath);
        void DeleteFile(string filePath);
        Task WriteAllTextAsync(string path, string contents, Encoding encoding);
    }

    /// <summary>
    /// Absolute paths lie under the web root, mapped ones ("~/...") under the content root
    /// </summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly IWebHostEnvironment _environment;

        public NopFileProvider(IWebHostEnvironment environment) => _environment = environment;

        public string Combine(params string[] paths) => Path.Combine(paths);

        public string GetAbsolutePath(params string[] paths) =>
            Path.Combine([_environment.WebRootPath ?? Path.Combine(_environment.ContentRootPath, "wwwroot"), .. paths]);

        public string MapPath(string path) => Path.Combine(_environment.ContentRootPath, path.TrimStart('~', '/'));

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void DeleteDirectory(string path) => Directory.Delete(path, true);

        public string[] GetFiles(string directoryPath, string searchPattern = "", bool topDirectoryOnly = true) =>
            Directory.GetFiles(directoryPath, string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern,
                topDirectoryOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);

        public string GetFileName(string path) => Path.GetFileName(path);

        public bool FileExists(string filePath) => File.Exists(filePath);

        public void DeleteFile(string filePath) => File.Delete(filePath);

        public Task WriteAllTextAsync(string path, string contents, Encoding encoding) => File.WriteAllTextAsync(path, contents, encoding);
    }
}
