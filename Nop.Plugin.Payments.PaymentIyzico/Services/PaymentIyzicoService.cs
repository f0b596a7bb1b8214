/*
 * Turns nopCommerce orders into iyzico checkout-form initialize requests and refunds payments
 * already stored for an order. CreateCheckoutFormInitializeRequest loads the customer's addresses
 * and builds iyzico models for the buyer and the addresses. It then picks the allowed installment
 * counts, either a fixed set from settings or per-category options, and converts order items into
 * basket items with rounded, dot-separated prices. RefundAsync finds the stored payment whose
 * basket id equals the order GUID string, the same value the checkout request sends as BasketId.
 * It checks the refund against the stored items, calls the iyzico refund API and saves a refund
 * row on success.
 */
using Iyzipay.Model;
using Iyzipay.Request;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Data;
using Nop.Plugin.Payments.PaymentIyzico.Domains;
using Nop.Plugin.Payments.PaymentIyzico.Enums;
using Nop.Plugin.Payments.PaymentIyzico.Helpers;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Nop.Plugin.Payments.PaymentIyzico.Services
{
    /// <summary>
    /// PaymentIyzico service
    /// </summary>
    public class PaymentIyzicoService : IPaymentIyzicoService
    {
        #region Fields

        /// <summary>
        /// Supplies the API key and secret for configuration checks and API calls, the installment
        /// mode, and the JSON text of per-category installment options.
        /// </summary>
        private readonly PaymentIyzicoSettings _paymentIyzicoSettings;
        private readonly IWebHelper _webHelper;
        private readonly IWorkContext _workContext;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Refund rows, one per refunded order, which RefundAsync both checks and writes.
        /// </summary>
        private readonly IRepository<PaymentIyzicoRefund> _iyzicoPaymentRefundRepository;
        private readonly IRepository<PaymentIyzicoItem> _iyzicoPaymentItemRepository;
        /// <summary>
        /// Stored iyzico payments, looked up by their BasketId.
        /// </summary>
        private readonly IRepository<PaymentIyzicoPay> _iyzicoPaymentRepository;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly ICountryService _countryService;
        private readonly ICustomerService _customerService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IAddressService _addressService;
        private readonly IOrderService _orderService;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IStateProvinceService _stateProvinceService;
        private readonly IAddressAttributeParser _addressAttributeParser;

        #endregion

        #region Ctor
        public PaymentIyzicoService(PaymentIyzicoSettings paymentIyzicoSettings,
            IWebHelper webHelper, IWorkContext workContext, ILocalizationService localizationService,
            IRepository<PaymentIyzicoRefund> iyzicoPaymentRefundRepository, IPriceCalculationService priceCalculationService,
            IRepository<PaymentIyzicoItem> iyzicoPaymentItemRepository, IRepository<PaymentIyzicoPay> iyzicoPaymentRepository,
            ICountryService countryService, ICustomerService customerService,
            IGenericAttributeService genericAttributeService, IAddressService addressService, IOrderService orderService,
            IProductService productService, ICategoryService categoryService, IStateProvinceService stateProvinceService,

            IAddressAttributeParser addressAttributeParser)
        {
            _paymentIyzicoSettings = paymentIyzicoSettings;
            _webHelper = webHelper;
            _workContext = workContext;
            _localizationService = localizationService;
            _iyzicoPaymentRefundRepository = iyzicoPaymentRefundRepository;
            _priceCalculationService = priceCalculationService;
            _iyzicoPaymentItemRepository = iyzicoPaymentItemRepository;
            _iyzicoPaymentRepository = iyzicoPaymentRepository;

            _countryService = countryService;
            _customerService = customerService;
            _genericAttributeService = genericAttributeService;
            _addressService = addressService;
            _orderService = orderService;
            _productService = productService;
            _categoryService = categoryService;
            _stateProvinceService = stateProvinceService;

            _addressAttributeParser = addressAttributeParser;
        }

        #endregion
        /// <summary>
        /// Rounds with the store's price rounding, then formats with two decimals and the en-US
        /// culture, so the separator is always a dot whatever the server culture; a rounded 12.5
        /// becomes "12.50".
        /// </summary>
        private async Task<string> RoundAndFormatPriceAsync(decimal value)
        {
            return (await _priceCalculationService.RoundPriceAsync(value)).ToString("f2", new System.Globalization.CultureInfo("en-US"));
        }
        #region PaymentIyzico

        /// <summary>
        /// RefundAsync refuses any order that already has a matching row here, so each order can be
        /// refunded through this service only once.
        /// </summary>
        private async Task<bool> ExistsIyzicoPaymentRefundAsync(int orderId)
        {
            var query = _iyzicoPaymentRefundRepository.Table;
            query = query.Where(q => q.OrderId == orderId);

            return await query.AnyAsync();
        }
        /// <summary>
        /// Returns every stored line item of one iyzico payment; RefundAsync sums their PaidPrice
        /// to cap the refund amount.
        /// </summary>
        private async Task<IList<PaymentIyzicoItem>> GetIyzicoPaymentItemsByIyzicoPaymentIdAsync(int iyzicoPaymentId)
        {
            var query = _iyzicoPaymentItemRepository.Table;
            query = query.Where(q => q.IyzicoPaymentId == iyzicoPaymentId);

            return await query.ToListAsync();
        }
        /// <summary>
        /// Gives the first stored payment with this basket id, or null when there is none.
        /// </summary>
        private async Task<PaymentIyzicoPay> GetIyzicoPaymentByBasketIdAsync(string basketId)
        {
            var query = _iyzicoPaymentRepository.Table;
            return await query.FirstOrDefaultAsync(q => q.BasketId == basketId);
        }


        #endregion
        #region reqs
        /// <summary>
        /// Maps a nop address to an iyzico address. A missing CountryId becomes 0, no country is
        /// found, and a NopException is thrown; ContactName joins the first and last name with one
        /// space.
        /// </summary>
        private async Task<Iyzipay.Model.Address> GetAddressAsync(Nop.Core.Domain.Common.Address address)
        {
            var country = await _countryService.GetCountryByIdAsync(address.CountryId.GetValueOrDefault());
            if (country == null)
                throw new NopException("Billing address country not set");

            return new Iyzipay.Model.Address
            {
                ContactName = address.FirstName + " " + address.LastName,
                City = address.City,
                Country = country.Name,
                Description = address.Address1,
                ZipCode = address.ZipPostalCode,
            };
        }
        /// <summary>
        /// Builds the iyzico buyer by reloading the customer, the billing address and its country,
        /// and throws NopException when the address or country is missing.
        /// </summary>
        private async Task<Buyer> GetBuyerAsync(int customerId)
        {
            var customer = await _customerService.GetCustomerByIdAsync(customerId);
            var customerIdentityNumber = customer.VatNumber;
            // An empty or null VAT number is replaced by a fixed digit string, so IdentityNumber
            // is never empty.
            if (string.IsNullOrEmpty(customerIdentityNumber))
                customerIdentityNumber = "11111111111";

            var billingAddress = await _addressService.GetAddressByIdAsync(customer.BillingAddressId.GetValueOrDefault());
            if (billingAddress == null)
                throw new NopException("Customer billing address not set");

            var country = await _countryService.GetCountryByIdAsync(billingAddress.CountryId.GetValueOrDefault());
            if (country == null)
                throw new NopException("Billing address country not set");

            // Looked up before the buyer is built; the City field below uses the state name only
            // when the address has a StateProvinceId, and otherwise uses the address city.
            var stateProvince = await _stateProvinceService.GetStateProvinceByAddressAsync(billingAddress);
            var buyer = new Buyer
            {
                Id = customer.CustomerGuid.ToString(),
                Name = customer.FirstName,
                Surname = customer.LastName,
                Email = customer.Email ?? billingAddress.Email,
                IdentityNumber = customerIdentityNumber,
                RegistrationAddress = billingAddress.Address1,
                Ip = customer.LastIpAddress,
                City = billingAddress.StateProvinceId.HasValue ? stateProvince.Name : billingAddress.City,
                Country = country.Name,
                ZipCode = billingAddress.ZipPostalCode,
                GsmNumber = customer.Phone
            };
            return buyer;
        }
        /// <summary>
        /// Converts each order item into one iyzico basket item, in the same order as the input
        /// list.
        /// </summary>
        private async Task<List<BasketItem>> GetBasketItemsAsync(IList<OrderItem> orderItems)
        {
            return await orderItems.SelectAwait(async orderItem =>
            {
                var product = await _productService.GetProductByIdAsync(orderItem.ProductId);

                var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(orderItem.ProductId);

                // Collects the name of each category the product belongs to; the query runs only
                // when ToListAsync materialises it below.
                var categoriesName = productCategories.SelectAwait(async c =>
                {
                    var category = await _categoryService.GetCategoryByIdAsync(c.CategoryId);
                    return category.Name;
                });

                // A product in no category gets an empty name.
                var productCategoriesString = string.Join(",", await categoriesName.ToListAsync());

                // Price is the line total with tax minus the line discount: unit price 10.00,
                // quantity 3 and discount 5.00 give 25.00, sent as "25.00". Every item is sent as
                // PHYSICAL.
                return new BasketItem
                {
                    Id = $"{product.Id}",
                    Name = product.Name,
                    Category1 = productCategoriesString,
                    Price = await RoundAndFormatPriceAsync(orderItem.UnitPriceInclTax * orderItem.Quantity - orderItem.DiscountAmountInclTax),
                    ItemType = $"{BasketItemType.PHYSICAL}"
                };
            }).ToListAsync();
        }

        #endregion

        /// <summary>
        /// Counts as configured only when both ApiKey and SecretKey are non-empty; null settings
        /// count as not configured.
        /// </summary>
        private Task<bool> IsConfiguredAsync()
        {
            return Task.FromResult(!string.IsNullOrEmpty(_paymentIyzicoSettings?.ApiKey) && !string.IsNullOrEmpty(_paymentIyzicoSettings?.SecretKey));
        }


        /// <summary>
        /// refund payment
        /// </summary>
        /// <param name="refundPaymentRequest">Request</param>
        /// <returns>Result</returns>
        public async Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
        {
            // Order of checks: an earlier refund, then the stored payment, then the amount cap.
            // Any failure throws before the iyzico API is called.
            var order = refundPaymentRequest.Order;
            if (await ExistsIyzicoPaymentRefundAsync(order.Id))
                throw new NopException("Previously returned");
            var customerId = order.CustomerId;
            // The stored payment is found through the order GUID string, so a payment saved under
            // another basket id is not found and a NopException is thrown.
            var iyzicoPayment = await GetIyzicoPaymentByBasketIdAsync($"{order.OrderGuid}") ?? throw new NopException("The payment was not.");
            var iyzicoPaymentItems = (await GetIyzicoPaymentItemsByIyzicoPaymentIdAsync(iyzicoPayment.Id)) ?? throw new NopException("The payment was not.");
            // The cap is the sum of the stored items' PaidPrice: items of 40 and 60 allow up to
            // 100, and 100.01 throws.
            if (refundPaymentRequest.AmountToRefund > iyzicoPaymentItems.Sum(x => x.PaidPrice))
                throw new NopException($"Invalid 'amount to refund':{refundPaymentRequest.AmountToRefund}");

            var ip = _webHelper.GetCurrentIpAddress();
            // Locale follows the current working language, while currency follows the currency
            // code saved on the order.
            var locale = PaymentIyzicoHelper.GetLocale((await _workContext.GetWorkingLanguageAsync()).UniqueSeoCode);
            var currency = PaymentIyzicoHelper.GetIyzicoCurrency(order.CustomerCurrencyCode);
            // ConversationId is the order's capture transaction id, or an empty string when that
            // is null. Price uses the same rounding and en-US formatting as basket items.
            var createAmountBasedRefundRequest = new CreateRefundRequest
            {
                ConversationId = order.CaptureTransactionId ?? "",
                Price = await RoundAndFormatPriceAsync(refundPaymentRequest.AmountToRefund),
                PaymentTransactionId = iyzicoPayment.PaymentId,
                Ip = ip,
                Currency = currency,
                Locale = locale
            };

            // Configuration is checked only after the request is built but before any network
            // call; missing keys raise ArgumentNullException instead of returning a result error.
            if (!await IsConfiguredAsync())
                throw new ArgumentNullException("ApiKey");

            var options = PaymentIyzicoHelper.GetApiContext(_paymentIyzicoSettings);
            // Calls the iyzico refund API synchronously, with options built from the plugin
            // settings.
            var refund = Refund.Create(createAmountBasedRefundRequest, options);
            // Only a status equal to the FAILURE text counts as an error; any other status is
            // treated as success and recorded.
            if (refund.Status == $"{Status.FAILURE}")
            {
                // A localized message keyed by the iyzico error code is used, and iyzico's own
                // message is used when the lookup yields null. The failure goes back as a result
                // error, not an exception.
                var errorMessage = (await _localizationService.GetResourceAsync("Plugins.Payments.PaymentIyzico.ErrorMessage." + refund.ErrorCode)) ?? refund.ErrorMessage;
                return new RefundPaymentResult() { Errors = new[] { errorMessage } };
            }

            // The saved amount is parsed from the price iyzico returns, not from the requested
            // amount. An empty transaction id is stored as "0".
            await _iyzicoPaymentRefundRepository.InsertAsync(new PaymentIyzicoRefund
            {
                CustomerId = customerId,
                OrderId = order.Id,
                PaymentTransactionId = string.IsNullOrEmpty(refund.PaymentTransactionId) ? "0" : refund.PaymentTransactionId,
                Amount = PaymentIyzicoHelper.DecimalParse(refund.Price),
                PaymentId = refund.PaymentId,
                CreatedOnUtc = DateTime.UtcNow
            });

            // The new status follows the request's partial-refund flag, not a comparison of
            // amounts.
            return new RefundPaymentResult { NewPaymentStatus = refundPaymentRequest.IsPartialRefund ? PaymentStatus.PartiallyRefunded : PaymentStatus.Refunded };
        }
        /// <summary>
        /// Create payment request
        /// </summary>
        /// <param name="order">order</param>
        /// <returns>Request</returns>
        public virtual async Task<
            CreateCheckoutFormInitializeRequest> CreateCheckoutFormInitializeRequest(Order order)
        {
            // Each address and buyer lookup below depends on the order's customer, so a null order
            // is rejected first.
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            // A missing customer or billing address id becomes 0, no address is found, and
            // NopException is thrown.
            var billingAddress = await _addressService.GetAddressByIdAsync((await _customerService.GetCustomerByIdAsync(order.CustomerId))?.BillingAddressId ?? 0);

            if (billingAddress == null)
                throw new NopException("Customer billing address not set");

            // The shipping address is optional; without one the billing model is reused below.
            var shippingAddress = await _addressService.GetAddressByIdAsync((await _customerService.GetCustomerByIdAsync(order.CustomerId))?.ShippingAddressId ?? 0);



            var billingAddressModel = await GetAddressAsync(billingAddress);
            var shippingAddressModel = shippingAddress != null ? (await GetAddressAsync(shippingAddress)) : billingAddressModel;


            // The order GUID serves as both ConversationId and BasketId; RefundAsync later relies
            // on BasketId to find the payment. Currency comes from the working currency. PaidPrice
            // is the order total and Price is the subtotal with tax, both formatted by the helper.
            var request = new CreateCheckoutFormInitializeRequest
            {
                Locale = PaymentIyzicoHelper.GetLocale((await _workContext.GetWorkingLanguageAsync()).UniqueSeoCode),
                ConversationId = $"{order.OrderGuid}",
                Currency = PaymentIyzicoHelper.GetIyzicoCurrency((await _workContext.GetWorkingCurrencyAsync()).CurrencyCode),
                PaymentGroup = $"{PaymentGroup.PRODUCT}",
                BasketId = $"{order.OrderGuid}",
                CallbackUrl = _webHelper.GetStoreLocation(true) + "PaymentIyzico/CallbackConfirm",
                PaidPrice = PaymentIyzicoHelper.ToString(order.OrderTotal),
                Price = PaymentIyzicoHelper.ToString(order.OrderSubtotalInclTax),
            };

            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);


            List<int> installments = new List<int>();

            // Any mode other than Custom maps straight to a fixed list of installment counts. A
            // mode matching no case leaves the list empty, and that empty list is still assigned.
            if (_paymentIyzicoSettings.Installment != (int)PaymentIyzicoInstallmentType.Custom)
            {
                switch (_paymentIyzicoSettings.Installment)
                {
                    case (int)PaymentIyzicoInstallmentType.MaxOption:
                        installments.AddRange(new int[] { 1, 2, 3, 6, 9 });
                        break;
                    case (int)PaymentIyzicoInstallmentType.NonInstallment:
                        installments.AddRange(new int[] { 1 });
                        break;
                    case (int)PaymentIyzicoInstallmentType.x2:
                        installments.AddRange(new int[] { 1, 2 });
                        break;
                    case (int)PaymentIyzicoInstallmentType.x3:
                        installments.AddRange(new int[] { 1, 2, 3 });
                        break;
                    case (int)PaymentIyzicoInstallmentType.x6:
                        installments.AddRange(new int[] { 1, 2, 3, 6 });
                        break;
                    case (int)PaymentIyzicoInstallmentType.x9:
                        installments.AddRange(new int[] { 1, 2, 3, 6, 9 });
                        break;
                }
                request.EnabledInstallments = installments;
            }

            else
            {
                // In Custom mode the settings hold JSON that maps a category id to an installment
                // option value. A JSON error is swallowed and leaves the map null, so no category
                // matches.
                Dictionary<int, int> installmentOptions = null;
                try
                {
                    installmentOptions = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, int>>(_paymentIyzicoSettings.InstallmentOptions ?? "");
                }
                catch (Newtonsoft.Json.JsonException)
                {
                }
                var installment = new Dictionary<int, int>();

                // Records the configured option for each category of each ordered product. A
                // category shared by several products keeps its single configured value.
                foreach (var item in orderItems)
                {
                    var categories = await _categoryService.GetProductCategoriesByProductIdAsync(item.ProductId);
                    foreach (var category in categories)
                    {
                        if (installmentOptions != null && installmentOptions.ContainsKey(category.CategoryId))
                        {
                            installment[category.CategoryId] = installmentOptions[category.CategoryId];
                        }
                    }
                }
                foreach (var pair in installment)
                {
                    installments.Add(pair.Value);
                }
                // Picks the matched option with the smallest non-zero value; values 3 and 5 give
                // 3. When nothing matched or all values are zero, the default pair carries Value
                // 0.
                var minValueExceptZero = installment.OrderBy(kvp => kvp.Value).FirstOrDefault(kvp => kvp.Value != 0);
                // A chosen value that matches no case leaves EnabledInstallments unset on the
                // request.
                switch (minValueExceptZero.Value)
                {
                    case (int)PaymentIyzicoInstallmentType.MaxOption:
                        request.EnabledInstallments = new List<int> { 1, 2, 3, 6, 9 };
                        break;
                    case (int)PaymentIyzicoInstallmentType.NonInstallment:
                        request.EnabledInstallments = new List<int> { 1 };
                        break;
                    case (int)PaymentIyzicoInstallmentType.x2:
                        request.EnabledInstallments = new List<int> { 1, 2 };
                        break;
                    case (int)PaymentIyzicoInstallmentType.x3:
                        request.EnabledInstallments = new List<int> { 1, 2, 3 };
                        break;
                    case (int)PaymentIyzicoInstallmentType.x6:
                        request.EnabledInstallments = new List<int> { 1, 2, 3, 6 };
                        break;
                    case (int)PaymentIyzicoInstallmentType.x9:
                        request.EnabledInstallments = new List<int> { 1, 2, 3, 6, 9 };
                        break;
                }

            }
            // The buyer is built after the installment choice; GetBuyerAsync reloads the customer
            // and billing address and may throw there too.
            request.Buyer = await GetBuyerAsync(order.CustomerId);
            request.BillingAddress = billingAddressModel;
            request.ShippingAddress = shippingAddressModel;
            // Reuses the order items loaded earlier, so basket items and installment choices come
            // from the same list.
            request.BasketItems = await GetBasketItemsAsync(orderItems);
            return request;
        }
    }
}
