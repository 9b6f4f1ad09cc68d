// Stand-in for the nopCommerce host (Nop.Data): the store's database, held in memory and read from a JSON file.
using System.Collections.Concurrent;
using System.Text.Json;
using Nop.Core;
using Nop.Core.Domain.Stores;

namespace Nop.Data
{
    /// <summary>
    /// The tables of the store: each is a JSON array named after its entity type
    /// </summary>
    public class NopData
    {
        private readonly Dictionary<string, JsonElement> _tables;
        private readonly ConcurrentDictionary<Type, object> _loaded = new();

        public NopData(string path)
        {
            _tables = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
        }

        public int ActiveStoreScope { get; set; }

        /// <summary>
        /// Each table is deserialized once per type and the same list is returned after that, so
        /// changes made through it last for this object's life; a type absent from the file starts
        /// empty.
        /// </summary>
        public List<T> Table<T>() => (List<T>)_loaded.GetOrAdd(typeof(T),
            type => _tables.TryGetValue(type.Name, out var rows) ? rows.Deserialize<List<T>>() : new List<T>());

        public bool InStore<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported =>
            storeId == 0 || !entity.LimitedToStores || Table<StoreMapping>().Any(m =>
                m.EntityName == typeof(T).Name && m.EntityId == entity.Id && m.StoreId == storeId);
    }

    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, Task<IQueryable<TEntity>>> func = null,
            int pageIndex = 0, int pageSize = int.MaxValue);
    }

    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly NopData _data;

        public EntityRepository(NopData data) => _data = data;

        public async Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, Task<IQueryable<TEntity>>> func = null,
            int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var query = _data.Table<TEntity>().AsQueryable();
            if (func != null)
                query = await func(query);
            return new PagedList<TEntity>(query.ToList(), pageIndex, pageSize);
        }
    }
}
