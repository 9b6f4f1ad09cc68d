// Stand-in for the nopCommerce host (Nop.Services): catalog, content, prices, taxes, currencies and customers,
// read from the in-memory data.
using System.Globalization;
using Nop.Core;
using Nop.Core.Domain.Blogs;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Data;
using Nop.Services.Directory;
using Nop.Services.Tax;

namespace Nop.Services.Catalog
{
    public interface ICategoryService
    {
        Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false);
    }

    public interface IProductService
    {
        Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, int storeId = 0, bool visibleIndividuallyOnly = false);
    }

    public interface IManufacturerService
    {
        Task<IList<Manufacturer>> GetAllManufacturersAsync(int storeId = 0);
    }

    public interface IProductTagService
    {
        Task<IList<ProductTag>> GetAllProductTagsAsync();
        Task<Dictionary<int, int>> GetProductCountAsync(int storeId);
    }

    public interface IPriceCalculationService
    {
        Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, IList<string> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal additionalCharge = 0, bool includeDiscounts = true, int quantity = 1);
    }

    public interface IPriceFormatter
    {
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency, int languageId, bool priceIncludesTax);
    }

    public class CatalogService : ICategoryService, IProductService, IManufacturerService, IProductTagService
    {
        private readonly NopData _data;

        public CatalogService(NopData data) => _data = data;

        private IEnumerable<Product> Products(int storeId) => _data.Table<Product>().Where(p => p.Published && _data.InStore(p, storeId));

        public Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false) =>
            Task.FromResult<IList<Category>>(_data.Table<Category>().Where(c => (showHidden || c.Published) && _data.InStore(c, storeId)).ToList());

        public Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, int storeId = 0, bool visibleIndividuallyOnly = false) =>
            Task.FromResult<IPagedList<Product>>(new PagedList<Product>(Products(storeId)
                .Where(p => !visibleIndividuallyOnly || p.VisibleIndividually).OrderBy(p => p.Id).ToList(), pageIndex, pageSize));

        public Task<IList<Manufacturer>> GetAllManufacturersAsync(int storeId = 0) =>
            Task.FromResult<IList<Manufacturer>>(_data.Table<Manufacturer>().Where(m => m.Published && _data.InStore(m, storeId)).ToList());

        public Task<IList<ProductTag>> GetAllProductTagsAsync() => Task.FromResult<IList<ProductTag>>(_data.Table<ProductTag>().ToList());

        public Task<Dictionary<int, int>> GetProductCountAsync(int storeId)
        {
            var products = Products(storeId).Select(p => p.Id).ToHashSet();
            return Task.FromResult(_data.Table<ProductTag>().ToDictionary(t => t.Id, t => t.ProductIds.Count(products.Contains)));
        }
    }

    /// <summary>
    /// Plain prices: no discounts, the product's tax rate, currencies by their rate to the primary one
    /// </summary>
    public class PriceService : IPriceCalculationService, IPriceFormatter, ITaxService, ICurrencyService
    {
        private readonly NopData _data;

        public PriceService(NopData data) => _data = data;

        public Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, IList<string> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal additionalCharge = 0, bool includeDiscounts = true, int quantity = 1) =>
            Task.FromResult((product.Price + additionalCharge, product.Price + additionalCharge, 0m, (IList<string>)[]));

        public Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer) =>
            Task.FromResult((includingTax ? price * (100 + product.TaxRate) / 100 : price, product.TaxRate));

        public Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency, int languageId, bool priceIncludesTax) =>
            Task.FromResult(price.ToString("0.00", CultureInfo.InvariantCulture) + (showCurrency ? " " + targetCurrency.CurrencyCode : ""));

        public Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Currency>>(_data.Table<Currency>().Where(c => (showHidden || c.Published) && _data.InStore(c, storeId)).ToList());

        public Task<Currency> GetCurrencyByIdAsync(int currencyId) => Task.FromResult(_data.Table<Currency>().FirstOrDefault(c => c.Id == currencyId));

        public Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrencyCode) =>
            Task.FromResult(amount * targetCurrencyCode.Rate);
    }
}

namespace Nop.Services.Tax
{
    public interface ITaxService
    {
        Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer);
    }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0);
        Task<Currency> GetCurrencyByIdAsync(int currencyId);
        Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrencyCode);
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetOrCreateBackgroundTaskUserAsync();
    }

    public class CustomerService : ICustomerService
    {
        private readonly Customer _backgroundTaskUser = new() { Id = 1 };

        /// <summary>
        /// The stub returns a fixed customer with Id 1 that is never stored, whereas nopCommerce
        /// finds or creates the background-task system customer in the database.
        /// </summary>
        public Task<Customer> GetOrCreateBackgroundTaskUserAsync() => Task.FromResult(_backgroundTaskUser);
    }
}

namespace Nop.Services.Topics
{
    using Nop.Services.Blogs;

    public interface ITopicService
    {
        Task<IList<Topic>> GetAllTopicsAsync(int storeId, bool ignoreAcl = false, bool showHidden = false);
    }

    public class ContentService : ITopicService, IBlogService
    {
        private readonly NopData _data;

        public ContentService(NopData data) => _data = data;

        /// <summary>
        /// ignoreAcl is ignored and no access-control list is applied, whereas nopCommerce filters
        /// topics by customer roles unless ignoreAcl is set.
        /// </summary>
        public Task<IList<Topic>> GetAllTopicsAsync(int storeId, bool ignoreAcl = false, bool showHidden = false) =>
            Task.FromResult<IList<Topic>>(_data.Table<Topic>().Where(t => (showHidden || t.Published) && _data.InStore(t, storeId))
                .OrderBy(t => t.DisplayOrder).ToList());

        /// <summary>
        /// Post start and end dates are not checked, whereas nopCommerce by default leaves out
        /// posts outside them.
        /// </summary>
        public Task<IPagedList<BlogPost>> GetAllBlogPostsAsync(int storeId = 0, int languageId = 0, int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IPagedList<BlogPost>>(new PagedList<BlogPost>(_data.Table<BlogPost>()
                .Where(p => (languageId == 0 || p.LanguageId == languageId) && _data.InStore(p, storeId)).ToList(), pageIndex, pageSize));
    }
}

namespace Nop.Services.Blogs
{
    public interface IBlogService
    {
        Task<IPagedList<BlogPost>> GetAllBlogPostsAsync(int storeId = 0, int languageId = 0, int pageIndex = 0, int pageSize = int.MaxValue);
    }
}
