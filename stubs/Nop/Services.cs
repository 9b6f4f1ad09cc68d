// Stand-in for the nopCommerce host (Nop.Services): settings, localization, URL slugs, stores, plug-ins,
// scheduled tasks, events, logging and notifications, kept in the in-memory data.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public static class NopSettingsDefaults
    {
        public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.");
    }

    public interface ISettingService
    {
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true);
        Task ClearCacheAsync();
    }

    /// <summary>
    /// Values are kept per store under "TypeName.Property" keys; store 0 holds the value for all stores
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly NopData _data;

        public SettingService(NopData data) => _data = data;

        private List<Setting> Settings => _data.Table<Setting>();

        private Setting Find(string key, int storeId) =>
            Settings.FirstOrDefault(s => s.StoreId == storeId && s.Name.Equals(key, StringComparison.OrdinalIgnoreCase));

        private static string Key<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            $"{typeof(T).Name}.{((MemberExpression)keySelector.Body).Member.Name}";

        private Task SetAsync(string key, Type type, object value, int storeId)
        {
            var text = TypeDescriptor.GetConverter(type).ConvertToInvariantString(value) ?? "";
            var setting = Find(key, storeId);
            if (setting == null)
                Settings.Add(new Setting { Name = key, Value = text, StoreId = storeId });
            else
                setting.Value = text;
            return Task.CompletedTask;
        }

        public Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var key = $"{type.Name}.{property.Name}";
                var setting = (storeId > 0 ? Find(key, storeId) : null) ?? Find(key, 0);
                if (setting != null)
                    property.SetValue(settings, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting.Value));
            }
            return Task.FromResult(settings);
        }

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() =>
            (T)await LoadSettingAsync(typeof(T), storeId);

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                await SetAsync($"{typeof(T).Name}.{property.Name}", property.PropertyType, property.GetValue(settings), storeId);
        }

        /// <summary>
        /// clearCache is ignored here, unlike nopCommerce, which clears the cached settings when it
        /// is true.
        /// </summary>
        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new() =>
            SetAsync(Key(keySelector), typeof(TPropType), keySelector.Compile()(settings), storeId);

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await SaveSettingAsync(settings, keySelector, storeId, clearCache);
            else
                Settings.RemoveAll(s => s.StoreId == storeId && s.Name.Equals(Key(keySelector), StringComparison.OrdinalIgnoreCase));
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
            Task.FromResult(Find(Key(keySelector), storeId) != null);

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            Settings.RemoveAll(s => s.Name.StartsWith(typeof(T).Name + ".", StringComparison.OrdinalIgnoreCase));
            return Task.CompletedTask;
        }

        public Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            var setting = Find(key, storeId) ?? (loadSharedValueIfNotFound ? Find(key, 0) : null);
            return Task.FromResult(setting == null ? defaultValue : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(setting.Value));
        }

        public Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true) =>
            SetAsync(key, typeof(T), value, storeId);

        /// <summary>
        /// Does nothing here, whereas nopCommerce's setting service clears its settings cache; this
        /// one reads the setting list directly on every call.
        /// </summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames);
        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int languageId) where TEntity : BaseEntity;
    }

    /// <summary>
    /// Locale resources are kept for one (the admin's) language; localized values per entity, property and language
    /// </summary>
    public class LocalizationService : ILocalizationService, ILanguageService
    {
        private readonly NopData _data;

        public LocalizationService(NopData data) => _data = data;

        private List<LocaleStringResource> Resources => _data.Table<LocaleStringResource>();

        public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Language>>(_data.Table<Language>().Where(l => (showHidden || l.Published) && _data.InStore(l, storeId))
                .OrderBy(l => l.DisplayOrder).ToList());

        public Task<string> GetResourceAsync(string resourceKey) => Task.FromResult(Resources
            .FirstOrDefault(r => r.ResourceName.Equals(resourceKey, StringComparison.OrdinalIgnoreCase))?.ResourceValue ?? resourceKey);

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            await DeleteLocaleResourcesAsync(resources.Keys.ToList());
            Resources.AddRange(resources.Select(r => new LocaleStringResource { ResourceName = r.Key, ResourceValue = r.Value }));
        }

        public Task DeleteLocaleResourcesAsync(IList<string> resourceNames)
        {
            Resources.RemoveAll(r => resourceNames.Contains(r.ResourceName, StringComparer.OrdinalIgnoreCase));
            return Task.CompletedTask;
        }

        public Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector, int languageId) where TEntity : BaseEntity
        {
            var key = ((MemberExpression)keySelector.Body).Member.Name;
            var value = _data.Table<LocalizedProperty>().FirstOrDefault(p => p.LocaleKeyGroup == typeof(TEntity).Name
                && p.EntityId == entity.Id && p.LanguageId == languageId && p.LocaleKey == key)?.LocaleValue;
            return Task.FromResult(string.IsNullOrEmpty(value)
                ? keySelector.Compile()(entity)
                : (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(value));
        }
    }
}

namespace Nop.Services.Seo
{
    public interface IUrlRecordService
    {
        Task<string> GetSeNameAsync(int entityId, string entityName, int languageId = 0, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true);
    }

    public class UrlRecordService : IUrlRecordService
    {
        private readonly NopData _data;

        public UrlRecordService(NopData data) => _data = data;

        /// <summary>
        /// The slug of that language, else (when asked) the one of the default language (0)
        /// </summary>
        public Task<string> GetSeNameAsync(int entityId, string entityName, int languageId = 0, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
        {
            // ensureTwoPublishedLanguages is ignored here; nopCommerce looks up the given
            // language's own slug only when at least two languages are published.
            var records = _data.Table<UrlRecord>().Where(r => r.EntityId == entityId && r.EntityName == entityName).ToList();
            var slug = records.FirstOrDefault(r => r.LanguageId == languageId)?.Slug;
            if (string.IsNullOrEmpty(slug) && returnDefaultValue)
                slug = records.FirstOrDefault(r => r.LanguageId == 0)?.Slug;
            return Task.FromResult(slug ?? "");
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }

    public interface IStoreMappingService
    {
        Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;
    }

    public class StoreService : IStoreService, IStoreMappingService
    {
        private readonly NopData _data;

        public StoreService(NopData data) => _data = data;

        public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult<IList<Store>>(_data.Table<Store>().ToList());

        public Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported =>
            Task.FromResult(query.Where(e => _data.InStore(e, storeId)));
    }
}

namespace Nop.Services.Plugins
{
    public enum LoadPluginsMode
    {
        All = 0,
        InstalledOnly = 10,
        NotInstalledOnly = 20
    }

    public interface IPlugin
    {
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    /// <summary>
    /// A plug-in's plugin.json, and whether it is installed
    /// </summary>
    public class PluginDescriptor
    {
        public string Group { get; set; }
        public string FriendlyName { get; set; }
        public string SystemName { get; set; }
        public string Version { get; set; }
        public IList<string> SupportedVersions { get; set; } = [];
        public string Author { get; set; }
        public string FileName { get; set; }
        public bool Installed { get; set; }

        [JsonIgnore]
        public Assembly ReferencedAssembly { get; set; }

        [JsonIgnore]
        public Type PluginType => ReferencedAssembly?.GetTypes().FirstOrDefault(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
    }

    public interface IPluginService
    {
        Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
    }

    public class PluginService : IPluginService
    {
        private readonly NopData _data;

        public PluginService(NopData data) => _data = data;

        public Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin =>
            Task.FromResult(_data.Table<PluginDescriptor>().FirstOrDefault(d => d.SystemName == systemName
                && (loadMode == LoadPluginsMode.All || d.Installed == (loadMode == LoadPluginsMode.InstalledOnly))));
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : Plugins.IPlugin
    {
    }
}

namespace Nop.Services.ScheduleTasks
{
    public interface IScheduleTask
    {
        Task ExecuteAsync();
    }

    public interface IScheduleTaskService
    {
        Task<ScheduleTask> GetTaskByTypeAsync(string type);
        Task InsertTaskAsync(ScheduleTask task);
        Task DeleteTaskAsync(ScheduleTask task);
    }

    public class ScheduleTaskService : IScheduleTaskService
    {
        private readonly NopData _data;

        public ScheduleTaskService(NopData data) => _data = data;

        public Task<ScheduleTask> GetTaskByTypeAsync(string type) =>
            Task.FromResult(_data.Table<ScheduleTask>().FirstOrDefault(t => t.Type == type));

        public Task InsertTaskAsync(ScheduleTask task)
        {
            var tasks = _data.Table<ScheduleTask>();
            task.Id = tasks.Select(t => t.Id).DefaultIfEmpty().Max() + 1;
            tasks.Add(task);
            return Task.CompletedTask;
        }

        public Task DeleteTaskAsync(ScheduleTask task)
        {
            // Removes only this very object from the list, so a separate object with the same Id
            // stays, whereas nopCommerce deletes the row by its Id.
            _data.Table<ScheduleTask>().Remove(task);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermission
    {
        public static class Configuration
        {
            public const string MANAGE_SETTINGS = "Configuration.ManageSettings";
        }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
    }

    public class ConsoleLogger : ILogger
    {
        /// <summary>
        /// Writes the message and exception to standard error and ignores the customer, unlike
        /// nopCommerce's logger, which stores a log entry with the customer in the database.
        /// </summary>
        public Task ErrorAsync(string message, Exception exception = null, Customer customer = null) =>
            Console.Error.WriteLineAsync($"{message} {exception}");
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>
    /// Notifications are kept in TempData, as "type: message", until a page shows them
    /// </summary>
    public class NotificationService : INotificationService
    {
        public const string TempDataKey = "nop.notifications";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ITempDataDictionaryFactory _tempDataFactory;

        public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _tempDataFactory = tempDataFactory;
        }

        private void Add(string type, string message)
        {
            var tempData = _tempDataFactory.GetTempData(_httpContextAccessor.HttpContext);
            // Kept as a string array here; nopCommerce keeps the notifications in TempData as a
            // JSON-serialized list.
            tempData[TempDataKey] = (tempData.Peek(TempDataKey) as string[] ?? []).Append($"{type}: {message}").ToArray();
        }

        /// <summary>
        /// encode is ignored here; nopCommerce HTML-encodes the message when it is true.
        /// </summary>
        public void SuccessNotification(string message, bool encode = true) => Add("success", message);

        public void ErrorNotification(string message, bool encode = true) => Add("error", message);
    }
}
