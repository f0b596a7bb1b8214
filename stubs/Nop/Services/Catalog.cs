// Stand-in for the nopCommerce host: catalog, prices, addresses, countries, currencies and customers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Catalog
{
    /// <summary>
    /// These services answer straight from the repositories, with none of nopCommerce's caching,
    /// published-flag filtering, display-order sorting or discount rules.
    /// </summary>
    public interface ICategoryService
    {
        Task<IList<Category>> GetAllCategoriesAsync();
        Task<Category> GetCategoryByIdAsync(int categoryId);
        Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId);
    }

    public class CategoryService : ICategoryService
    {
        private readonly IRepository<Category> _categoryRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;

        public CategoryService(IRepository<Category> categoryRepository, IRepository<ProductCategory> productCategoryRepository)
        {
            _categoryRepository = categoryRepository;
            _productCategoryRepository = productCategoryRepository;
        }

        /// <summary>
        /// Returns every category ordered by Id. nopCommerce's version also drops deleted and
        /// unpublished categories and sorts by parent and display order.
        /// </summary>
        public async Task<IList<Category>> GetAllCategoriesAsync() => await _categoryRepository.Table.OrderBy(c => c.Id).ToListAsync();

        public async Task<Category> GetCategoryByIdAsync(int categoryId) => await _categoryRepository.GetByIdAsync(categoryId);

        public async Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId) =>
            await _productCategoryRepository.Table.Where(pc => pc.ProductId == productId).OrderBy(pc => pc.Id).ToListAsync();
    }

    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;

        public ProductService(IRepository<Product> productRepository) => _productRepository = productRepository;

        public async Task<Product> GetProductByIdAsync(int productId) => await _productRepository.GetByIdAsync(productId);
    }

    public interface IPriceCalculationService
    {
        Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Discount> appliedDiscounts)>
            GetFinalPriceAsync(Product product, Customer customer, Store store);
        Task<decimal> RoundPriceAsync(decimal value);
    }

    /// <summary>The final price is the product's price; prices round to 2 places.</summary>
    public class PriceCalculationService : IPriceCalculationService
    {
        /// <summary>
        /// No discounts, tier prices or attribute adjustments are applied, unlike nopCommerce. Both
        /// prices are Product.Price and the discount amount is 0, so a 19.99 product gives (19.99,
        /// 19.99, 0, empty list).
        /// </summary>
        public Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Discount> appliedDiscounts)>
            GetFinalPriceAsync(Product product, Customer customer, Store store) =>
            Task.FromResult((product.Price, product.Price, 0m, new List<Discount>()));

        /// <summary>
        /// Always rounds to 2 places with .NET's default midpoint-to-even rule, so 2.345 gives
        /// 2.34. nopCommerce instead applies the working currency's rounding type.
        /// </summary>
        public Task<decimal> RoundPriceAsync(decimal value) => Task.FromResult(Math.Round(value, 2));
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
    }

    public class AddressService : IAddressService
    {
        private readonly IRepository<Address> _addressRepository;

        public AddressService(IRepository<Address> addressRepository) => _addressRepository = addressRepository;

        public async Task<Address> GetAddressByIdAsync(int addressId) => await _addressRepository.GetByIdAsync(addressId);
    }

    /// <summary>Generic attributes; plug-in 002's service takes it but calls none of its members.</summary>
    public interface IGenericAttributeService
    {
    }

    public class GenericAttributeService : IGenericAttributeService
    {
    }

    /// <summary>Custom address attributes; plug-in 002 takes it but calls none of its members.</summary>
    public interface IAddressAttributeService
    {
    }

    public class AddressAttributeService : IAddressAttributeService
    {
    }

    /// <summary>Custom address attribute parser; plug-in 002 takes it but calls none of its members.</summary>
    public interface IAddressAttributeParser
    {
    }

    public class AddressAttributeParser : IAddressAttributeParser
    {
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<Country> GetCountryByIdAsync(int countryId);
        Task<Country> GetCountryByAddressAsync(Address address);
    }

    public class CountryService : ICountryService
    {
        private readonly IRepository<Country> _countryRepository;

        public CountryService(IRepository<Country> countryRepository) => _countryRepository = countryRepository;

        public async Task<Country> GetCountryByIdAsync(int countryId) => await _countryRepository.GetByIdAsync(countryId);

        public async Task<Country> GetCountryByAddressAsync(Address address) => await _countryRepository.GetByIdAsync(address?.CountryId);
    }

    public interface IStateProvinceService
    {
        Task<StateProvince> GetStateProvinceByAddressAsync(Address address);
    }

    public class StateProvinceService : IStateProvinceService
    {
        private readonly IRepository<StateProvince> _stateProvinceRepository;

        public StateProvinceService(IRepository<StateProvince> stateProvinceRepository) => _stateProvinceRepository = stateProvinceRepository;

        public async Task<StateProvince> GetStateProvinceByAddressAsync(Address address) =>
            await _stateProvinceRepository.GetByIdAsync(address?.StateProvinceId);
    }

    public interface ICurrencyService
    {
        Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency);
        Task<IList<Currency>> GetAllCurrenciesAsync();
        Task<Currency> GetCurrencyByIdAsync(int currencyId);
    }

    public class CurrencyService : ICurrencyService
    {
        private readonly IRepository<Currency> _currencyRepository;

        public CurrencyService(IRepository<Currency> currencyRepository) => _currencyRepository = currencyRepository;

        public Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency) =>
            Task.FromResult(amount * targetCurrency.Rate);

        /// <summary>
        /// Returns unpublished currencies too, ordered by Id. nopCommerce's version hides
        /// unpublished ones unless asked and sorts by display order.
        /// </summary>
        public async Task<IList<Currency>> GetAllCurrenciesAsync() => await _currencyRepository.Table.OrderBy(c => c.Id).ToListAsync();

        public async Task<Currency> GetCurrencyByIdAsync(int currencyId) => await _currencyRepository.GetByIdAsync(currencyId);
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task ApplyDiscountCouponCodeAsync(Customer customer, string couponCode);
        Task<IList<string>> ParseAppliedDiscountCouponCodesAsync(Customer customer);
        Task RemoveDiscountCouponCodesAsync(Customer customer);
    }

    public class CustomerService : ICustomerService
    {
        private readonly IRepository<Customer> _customerRepository;

        public CustomerService(IRepository<Customer> customerRepository) => _customerRepository = customerRepository;

        public async Task<Customer> GetCustomerByIdAsync(int customerId) => await _customerRepository.GetByIdAsync(customerId);

        public async Task ApplyDiscountCouponCodeAsync(Customer customer, string couponCode)
        {
            var codes = await ParseAppliedDiscountCouponCodesAsync(customer);
            if (string.IsNullOrEmpty(couponCode) || codes.Contains(couponCode, StringComparer.OrdinalIgnoreCase))
                return;
            codes.Add(couponCode);
            customer.DiscountCouponCodes = string.Join(",", codes);
            await _customerRepository.UpdateAsync(customer);
        }

        public Task<IList<string>> ParseAppliedDiscountCouponCodesAsync(Customer customer) =>
            Task.FromResult<IList<string>>((customer.DiscountCouponCodes ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries).ToList());

        public async Task RemoveDiscountCouponCodesAsync(Customer customer)
        {
            customer.DiscountCouponCodes = null;
            await _customerRepository.UpdateAsync(customer);
        }
    }
}

namespace Nop.Services.Discounts
{
    using Nop.Core.Domain.Orders;

    public interface IDiscountService
    {
        Task<IList<DiscountUsageHistory>> GetAllDiscountUsageHistoryAsync(int? discountId = null, int? customerId = null, int? orderId = null);
        Task<Discount> GetDiscountByIdAsync(int discountId);
        Task<Discount> GetDiscountByCouponCodeAsync(string couponCode);
        Task InsertDiscountUsageHistoryAsync(DiscountUsageHistory history);
    }

    public class DiscountService : IDiscountService
    {
        private readonly IRepository<Discount> _discountRepository;
        private readonly IRepository<DiscountUsageHistory> _historyRepository;
        private readonly IRepository<Order> _orderRepository;

        public DiscountService(IRepository<Discount> discountRepository, IRepository<DiscountUsageHistory> historyRepository,
            IRepository<Order> orderRepository)
        {
            _discountRepository = discountRepository;
            _historyRepository = historyRepository;
            _orderRepository = orderRepository;
        }

        /// <summary>Usage history filtered by discount, by the customer of the order, and by order.</summary>
        public async Task<IList<DiscountUsageHistory>> GetAllDiscountUsageHistoryAsync(int? discountId = null, int? customerId = null, int? orderId = null) =>
            await (from history in _historyRepository.Table
                   join order in _orderRepository.Table on history.OrderId equals order.Id
                   where (discountId == null || history.DiscountId == discountId)
                         && (customerId == null || order.CustomerId == customerId)
                         && (orderId == null || history.OrderId == orderId)
                   orderby history.Id
                   select history).ToListAsync();

        public async Task<Discount> GetDiscountByIdAsync(int discountId) => await _discountRepository.GetByIdAsync(discountId);

        public async Task<Discount> GetDiscountByCouponCodeAsync(string couponCode) =>
            await _discountRepository.Table.FirstOrDefaultAsync(d => d.CouponCode == couponCode);

        public async Task InsertDiscountUsageHistoryAsync(DiscountUsageHistory history) => await _historyRepository.InsertAsync(history);
    }
}
