/*
 * Implements the platform's payment method that charges cards through the Iyzipay client, either
 * directly or through a 3D Secure redirect, and refunds them later. Checkout state travels in the
 * HTTP session under the keys PaymentOrder and InstallmentViewModel and is mirrored in the
 * IyzicoPaymentPay repository. GetPaymentInfoAsync fills that state from the card form,
 * ProcessPaymentAsync attaches the order GUID and may charge at once, and PostProcessPaymentAsync
 * starts the 3D Secure flow when the order is still unpaid. Basket lines, buyer and addresses are
 * rebuilt from catalog, customer and address services for every gateway request. RefundAsync
 * relies on the per-item transaction ids saved after a successful charge, and install and
 * uninstall manage settings, locale strings and a notification email.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using Iyzipay;
using Iyzipay.Model;
using Iyzipay.Request;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Http.Extensions;
using Nop.Data;
using Nop.Plugin.Payments.IyzicoPayment.Components;
using Nop.Plugin.Payments.IyzicoPayment.Domains;
using Nop.Plugin.Payments.IyzicoPayment.Helper;
using Nop.Plugin.Payments.IyzicoPayment.Models;
using Nop.Plugin.Payments.IyzicoPayment.Validators;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Address = Nop.Core.Domain.Common.Address;

namespace Nop.Plugin.Payments.IyzicoPayment;

/// <summary>
/// The platform drives this class through BasePlugin and IPaymentMethod. Every field is readonly,
/// so the class keeps no mutable state of its own; all checkout state lives in the session and the
/// repositories.
/// </summary>
public class IyzicoPaymentProcess : BasePlugin, IPaymentMethod
{
    #region Constructor

    /// <summary>
    /// Static and read-only; it is used only to name the plugin in the subject and body of the
    /// install and uninstall notification email.
    /// </summary>
    private static readonly string PluginSystemName = IyzicoPaymentDefault.SystemName;
    private readonly ILocalizationService _localizationService;
    private readonly ISettingService _settingService;
    /// <summary>
    /// Settings instance injected at construction. Refunds, the handling fee and the API context
    /// for refund and cancel calls read it, while ProcessPaymentAsync and PostProcessPaymentAsync
    /// load a fresh copy through ISettingService instead.
    /// </summary>
    private readonly IyzicoPaymentSettings _iyzicoPaymentSettings;
    private readonly IWebHelper _webHelper;
    /// <summary>
    /// Used only by CreateMessageAsync to queue the install and uninstall notification.
    /// </summary>
    private readonly IQueuedEmailService _queuedEmailService;
    private readonly EmailAccountSettings _emailAccountSettings;
    private readonly IEmailAccountService _emailAccountService;
    private readonly IStoreContext _storeContext;
    /// <summary>
    /// Gives access to the current request's session, which carries the PaymentOrder and
    /// InstallmentViewModel entries between checkout steps, and to the response used for redirects.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IActionContextAccessor _actionContextAccessor;
    /// <summary>
    /// Together with the action context accessor, builds the admin configuration page URL from a
    /// named route.
    /// </summary>
    private readonly IUrlHelperFactory _urlHelperFactory;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly ILanguageService _languageService;
    /// <summary>
    /// Holds one IyzicoPaymentPay row per checkout. Rows are matched to orders through OrderNumber,
    /// which holds the order GUID once ProcessPaymentAsync has run.
    /// </summary>
    private readonly IRepository<IyzicoPaymentPay> _iyzicoPaymentPayRepository;
    /// <summary>
    /// Per-product payment rows linked by IyzicoPaymentPayId. After a successful direct charge they
    /// receive the gateway's PaymentTransactionId, which item-level refunds later need.
    /// </summary>
    private readonly IRepository<IyzicoPaymentItem> _iyzicoPaymentItemRepository;
    /// <summary>
    /// Receives one record for each successful refund or cancel confirmed by the gateway.
    /// </summary>
    private readonly IRepository<IyzicoPaymentRefund> _iyzicoPaymentRefundRepository;
    private readonly ILogger _logger;
    private readonly IDiscountService _discountService;
    private readonly ICustomerService _customerService;
    private readonly IOrderProcessingService _orderProcessingService;
    /// <summary>
    /// Supplies the current customer, working currency and working language that prices, currency
    /// codes and refund locales are computed with.
    /// </summary>
    private readonly IWorkContext _workContext;
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly IPriceCalculationService _priceCalculationService;
    private readonly ICategoryService _categoryService;
    private readonly IProductService _productService;
    private readonly ICountryService _countryService;
    private readonly IStateProvinceService _stateProvinceService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IOrderService _orderService;
    private readonly IAddressService _addressService;
    private readonly ICurrencyService _currencyService;

    /// <summary>
    /// Only stores the injected services; no lookup or gateway call happens during construction.
    /// </summary>
    public IyzicoPaymentProcess(ILocalizationService localizationService,
        ISettingService settingService,
        IyzicoPaymentSettings iyzicoPaymentSettings,
        IWebHelper webHelper,
        IQueuedEmailService queuedEmailService,
        EmailAccountSettings emailAccountSettings,
        IEmailAccountService emailAccountService,
        IStoreContext storeContext,
        IHttpContextAccessor httpContextAccessor,
        IActionContextAccessor actionContextAccessor,
        IUrlHelperFactory urlHelperFactory,
        IOrderTotalCalculationService orderTotalCalculationService,
        ILanguageService languageService,
        IRepository<IyzicoPaymentPay> iyzicoPaymentPayRepository,
        ILogger logger,
        IDiscountService discountService,
        ICustomerService customerService,
        IWorkContext workContext,
        IOrderProcessingService orderProcessingService,
        IWorkflowMessageService workflowMessageService,
        IPriceCalculationService priceCalculationService,
        ICategoryService categoryService,
        IProductService productService,
        ICountryService countryService,
        IStateProvinceService stateProvinceService,
        IShoppingCartService shoppingCartService,
        IOrderService orderService,
        IAddressService addressService,
        IRepository<IyzicoPaymentItem> iyzicoPaymentItemRepository,
        IRepository<IyzicoPaymentRefund> iyzicoPaymentRefundRepository,
        ICurrencyService currencyService)
    {
        _localizationService = localizationService;
        _settingService = settingService;
        _iyzicoPaymentSettings = iyzicoPaymentSettings;
        _webHelper = webHelper;
        _queuedEmailService = queuedEmailService;
        _emailAccountSettings = emailAccountSettings;
        _emailAccountService = emailAccountService;
        _storeContext = storeContext;
        _httpContextAccessor = httpContextAccessor;
        _actionContextAccessor = actionContextAccessor;
        _urlHelperFactory = urlHelperFactory;
        _orderTotalCalculationService = orderTotalCalculationService;
        _languageService = languageService;
        _iyzicoPaymentPayRepository = iyzicoPaymentPayRepository;
        _logger = logger;
        _discountService = discountService;
        _customerService = customerService;
        _orderProcessingService = orderProcessingService;
        _workflowMessageService = workflowMessageService;
        _priceCalculationService = priceCalculationService;
        _categoryService = categoryService;
        _productService = productService;
        _countryService = countryService;
        _stateProvinceService = stateProvinceService;
        _shoppingCartService = shoppingCartService;
        _orderService = orderService;
        _addressService = addressService;
        _iyzicoPaymentItemRepository = iyzicoPaymentItemRepository;
        _iyzicoPaymentRefundRepository = iyzicoPaymentRefundRepository;
        _currencyService = currencyService;
        _workContext = workContext;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Undoes an order that could not be paid. It returns each used coupon code to the customer,
    /// copies the order back into the shopping cart through ReOrderAsync, logs the message, then
    /// deletes the order. Reordering comes before deletion so the order's items are read while the
    /// order still exists.
    /// </summary>
    private async Task CancelOrder(Order order, string message = null)
    {
        // Usage history is filtered by this customer and this order, so only discounts recorded
        // against this order are restored.
        var discountHistory = await _discountService.GetAllDiscountUsageHistoryAsync(null, order.CustomerId, order.Id);
        if (discountHistory.Count > 0)
        {
            foreach (var history in discountHistory)
            {
                // The customer is looked up again on each pass; with several discounts, every
                // coupon code is applied to the same customer.
                var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
                var discount = await _discountService.GetDiscountByIdAsync(history.DiscountId);
                await _customerService.ApplyDiscountCouponCodeAsync(customer, discount.CouponCode);
            }
        }

        await _orderProcessingService.ReOrderAsync(order);
        // A null message falls back to a fixed default text, so the log entry is never empty.
        var messageLog = message ?? "Ödeme Alınamadı";
        //bir kayıt oluşturur
        await _logger.InsertLogAsync(LogLevel.Information, messageLog);
        // Deletion is the final step, after the cart has been refilled and the log entry written.
        await _orderService.DeleteOrderAsync(order);
    }

    /// <summary>
    /// Queues a low-priority notification email from the store's default email account to a fixed
    /// recipient. The install flag selects the installation or uninstall wording. The body links
    /// the current store's URL and shows its name. DefaultEmailAccountId must point at an existing
    /// account, because its Email and DisplayName fill the sender fields.
    /// </summary>
    private async Task CreateMessageAsync(bool install = true)
    {
        var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId);

        var queuedEmail = new QueuedEmail
        {
            CreatedOnUtc = DateTime.UtcNow,
            EmailAccountId = _emailAccountSettings.DefaultEmailAccountId,
            Priority = QueuedEmailPriority.Low,
            Subject = "Plugin " + (install ? "installation" : "uninstall") + " notification " + PluginSystemName,
            Body = $@"<p><a href=""{(await _storeContext.GetCurrentStoreAsync()).Url}"">{(await _storeContext.GetCurrentStoreAsync()).Name}</a>&nbsp;</p><p>Plugin {PluginSystemName} has been {(install ? "installed" : "uninstall")} </p>",
            To = "notifications@plugin-support.example",
            ToName = "Plugin Support",
            From = emailAccount.Email,
            FromName = emailAccount.DisplayName
        };
        // Only inserts into the queue; the actual sending is left to the platform's queued email
        // processing.
        await _queuedEmailService.InsertQueuedEmailAsync(queuedEmail);
    }

    /// <summary>
    /// Rounds with the platform's price rounding, then formats with two decimals under en-US
    /// culture. The decimal separator is therefore always a point and no group separators appear.
    /// For example, 1234.5 becomes "1234.50" whatever the shop's culture is.
    /// </summary>
    private async Task<string> RoundAndFormatPriceAsync(decimal value)
    {
        var result = await _priceCalculationService.RoundPriceAsync(value);
        return result.ToString("f2",
            new CultureInfo("en-US"));
    }

    /// <summary>
    /// Sums line totals for a shopping cart in the working currency. Each line's unit final price,
    /// with discounts applied for the current customer and store, is converted from the primary
    /// store currency and multiplied by quantity. For example, a converted unit price of 30.00 with
    /// quantity 2 adds 60.00. AggregateAsync has no seed, so the cart must hold at least one item.
    /// The sum is left unrounded, unlike the per-line prices from GetItemsAsync.
    /// </summary>
    private async Task<decimal> CartItemSumPriceAsync(IList<ShoppingCartItem> cart)
    {
        return await cart.SelectAwait(async orderItem =>
        {
            var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
            var (
                priceWithoutDiscounts,
                finalPrice,
                appliedDiscountAmount,
                appliedDiscounts)
                = await _priceCalculationService
                    .GetFinalPriceAsync(
                        product,
                        await _workContext.GetCurrentCustomerAsync(),
                        await _storeContext.GetCurrentStoreAsync());
            // Conversion happens before multiplying by quantity, in the same order GetItemsAsync
            // uses, so the total and the basket lines start from identical converted unit prices.
            return await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPrice, await _workContext.GetWorkingCurrencyAsync()) *
                   orderItem.Quantity;
        }).AggregateAsync((p, n) => p + n);
    }

    /// <summary>
    /// Same computation as CartItemSumPriceAsync, but over an order's items. Prices are fetched
    /// from the catalog now for the current customer, not taken from the prices stored on the order
    /// items. It also needs at least one item, because the aggregate has no seed.
    /// </summary>
    private async Task<decimal> OrderItemSumPriceAsync(IList<OrderItem> orderItems)
    {
        return await orderItems.SelectAwait(async orderItem =>
        {
            var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
            var (
                priceWithoutDiscounts,
                finalPrice,
                appliedDiscountAmount,
                appliedDiscounts)
                = await _priceCalculationService.GetFinalPriceAsync(product, await _workContext.GetCurrentCustomerAsync(), await _storeContext.GetCurrentStoreAsync());
            return await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPrice, await _workContext.GetWorkingCurrencyAsync()) *
                   orderItem.Quantity;
        }).AggregateAsync((p, n) => p + n);
    }

    /// <summary>
    /// Turns cart lines into Iyzipay basket items, one per line, in cart order. Id is the product
    /// id as text, which ProcessPaymentAsync later parses back to match gateway payment items to
    /// stored rows. Price is the rounded line total (unit price times quantity) in the working
    /// currency. Category1 joins all category names with commas and is empty when the product has
    /// none. Every item is sent as PHYSICAL.
    /// </summary>
    private async Task<List<BasketItem>> GetItemsAsync(IList<ShoppingCartItem> cart)
    {
        return await cart.SelectAwait(async orderItem =>
        {
            var product = await _productService.GetProductByIdAsync(orderItem.ProductId);

            var (
                priceWithoutDiscounts,
                finalPrice,
                appliedDiscountAmount,
                appliedDiscounts)
                = await _priceCalculationService.GetFinalPriceAsync(product,
                    await _workContext.GetCurrentCustomerAsync(),
                    await _storeContext.GetCurrentStoreAsync());

            // Each category mapping costs one more lookup to fetch its name, so a product in three
            // categories makes three extra calls.
            var categories = await _categoryService.GetProductCategoriesByProductIdAsync(orderItem.ProductId);
            var categoriesName = string.Join(",", await categories.SelectAwait(async c =>
                (await _categoryService.GetCategoryByIdAsync(c.CategoryId)).Name).ToListAsync());
            return new BasketItem
            {
                Id = $"{product.Id}",
                Name = product.Name,
                Category1 = categoriesName,
                Price = await RoundAndFormatPriceAsync(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPrice, await _workContext.GetWorkingCurrencyAsync()) *
                                                       orderItem.Quantity),
                ItemType = $"{BasketItemType.PHYSICAL}"
            };
        }).ToListAsync();
    }

    /// <summary>
    /// Order-item counterpart of GetItemsAsync, used by the 3D Secure path. It builds the same
    /// fields from the same price sources, so a product produces the same basket line whether it
    /// comes from the cart or from the order.
    /// </summary>
    private async Task<List<BasketItem>> GetBasketItemsAsync(IList<OrderItem> orderItems)
    {
        return await orderItems.SelectAwait(async orderItem =>
        {
            var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
            var categories = await _categoryService.GetProductCategoriesByProductIdAsync(orderItem.ProductId);
            var categoriesName = string.Join(",", await categories.SelectAwait(async c =>
                (await _categoryService.GetCategoryByIdAsync(c.CategoryId)).Name).ToListAsync());

            var (
                priceWithoutDiscounts,
                finalPrice,
                appliedDiscountAmount,
                appliedDiscounts)
                = await _priceCalculationService.GetFinalPriceAsync(product,
                    await _workContext.GetCurrentCustomerAsync(),
                    await _storeContext.GetCurrentStoreAsync());


            // Price is rounded per line here, while OrderItemSumPriceAsync sums unrounded values;
            // both start from the same converted unit price.
            return new BasketItem
            {
                Id = $"{product.Id}",
                Name = product.Name,
                Category1 = categoriesName,
                Price = await RoundAndFormatPriceAsync(await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(finalPrice, await _workContext.GetWorkingCurrencyAsync()) *
                                                       orderItem.Quantity),
                ItemType = $"{BasketItemType.PHYSICAL}"
            };
        }).ToListAsync();
    }

    /// <summary>
    /// Maps the shipping address onto the gateway's address model and falls back to the billing
    /// address when there is no shipping address. City prefers the state or province name when a
    /// StateProvinceId is set. Country is the two-letter ISO code, or "TR" when no country is set.
    /// At least one of the two addresses must be non-null.
    /// </summary>
    private async Task<Iyzipay.Model.Address> ShippingAddressIyzicoAsync(Address shippingAddress, Address billingAddress)
    {
        Iyzipay.Model.Address shippingAddressIyzico = new Iyzipay.Model.Address();
        if (shippingAddress != null)
        {
            shippingAddressIyzico.ContactName = shippingAddress.FirstName + " " + shippingAddress.LastName;
            // A set StateProvinceId wins over the free-text City, so an address with province X
            // and city Y is sent with City = X.
            shippingAddressIyzico.City = shippingAddress.StateProvinceId != null
                ? (await _stateProvinceService.GetStateProvinceByAddressAsync(shippingAddress)).Name
                : shippingAddress.City;
            shippingAddressIyzico.Country = shippingAddress.CountryId != null
                ? (await _countryService.GetCountryByAddressAsync(shippingAddress)).TwoLetterIsoCode
                : "TR";
            shippingAddressIyzico.Description = shippingAddress.Address1;
            shippingAddressIyzico.ZipCode = shippingAddress.ZipPostalCode;
        }
        else
        {
            // Fallback branch: the billing address supplies every field, so the gateway receives
            // the same data for shipping as for billing.
            shippingAddressIyzico.ContactName = billingAddress.FirstName + " " + billingAddress.LastName;
            shippingAddressIyzico.City = billingAddress.StateProvinceId != null
                ? (await _stateProvinceService.GetStateProvinceByAddressAsync(billingAddress)).Name
                : billingAddress.City;
            shippingAddressIyzico.Country = billingAddress.CountryId != null
                ? (await _countryService.GetCountryByAddressAsync(billingAddress)).TwoLetterIsoCode
                : "TR";
            shippingAddressIyzico.Description = billingAddress.Address1;
            shippingAddressIyzico.ZipCode = billingAddress.ZipPostalCode;
        }

        return shippingAddressIyzico;
    }

    /// <summary>
    /// Maps the billing address the same way the shipping mapper does. A null billing address
    /// yields an Address with every field left unset instead of throwing.
    /// </summary>
    private async Task<Iyzipay.Model.Address> BillingAddressIyzicoAsync(Address billingAddress)
    {
        Iyzipay.Model.Address billingAddressIyzico = new Iyzipay.Model.Address();
        if (billingAddress != null)
        {
            billingAddressIyzico.ContactName = billingAddress.FirstName + " " + billingAddress.LastName;
            billingAddressIyzico.City = billingAddress.StateProvinceId != null
                ? (await _stateProvinceService.GetStateProvinceByAddressAsync(billingAddress)).Name
                : billingAddress.City;
            billingAddressIyzico.Country = billingAddress.CountryId != null
                ? (await _countryService.GetCountryByAddressAsync(billingAddress)).TwoLetterIsoCode
                : "TR";
            billingAddressIyzico.Description = billingAddress.Address1;
            billingAddressIyzico.ZipCode = billingAddress.ZipPostalCode;
        }

        return billingAddressIyzico;
    }

    /// <summary>
    /// Builds the gateway buyer. Name, surname, phone and email prefer the customer record and fall
    /// back to the billing address only when the customer value is null; an empty string does not
    /// fall back. IdentityNumber falls back to a fixed placeholder, and the address-derived fields
    /// fall back to a fixed text. billingAddress must not be null, because several fields read it
    /// directly.
    /// </summary>
    private async Task<Buyer> BuyerAsync(Customer customer, Address billingAddress)
    {
        // Convert.ToDateTime on a null LastLoginDateUtc yields DateTime.MinValue, so a customer
        // who never logged in still gets a formatted date. Month and day are written without
        // leading zeros in both date fields.
        var buyer = new Buyer
        {
            Id = customer.Id.ToString(),
            Name = customer.FirstName ?? billingAddress.FirstName,
            Surname = customer.LastName ?? billingAddress.LastName,
            GsmNumber = customer.Phone ?? billingAddress.PhoneNumber,
            IdentityNumber = customer.VatNumber ?? "111111111111",
            Email = customer.Email ?? billingAddress.Email,
            LastLoginDate = Convert.ToDateTime(customer.LastLoginDateUtc).ToString("yyyy-M-d HH:mm:ss"),
            RegistrationDate = customer.CreatedOnUtc.ToString("yyyy-M-d  HH:mm:ss"),
            RegistrationAddress = billingAddress.Address1 ?? "Bilinmiyor",
            Ip = customer.LastIpAddress,
            City = billingAddress.City ?? "Bilinmiyor",
            Country = billingAddress.CountryId != null
                ? (await _countryService.GetCountryByAddressAsync(billingAddress)).TwoLetterIsoCode
                : "TR",
            ZipCode = billingAddress.ZipPostalCode ?? "Bilinmiyor",
        };

        return buyer;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Process a payment
    /// For the Ödeme işle
    /// </summary>
    /// <param name="processPaymentRequest">ödeme talebi hakkında bilgileri içeren ödeme isteği nesnesi</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the process payment result
    /// Işlem Ödeme sonuçları içeren ödeme işlem sonucu
    /// </returns>
    public async Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // Starts as a pending result that allows storing the card number. Only a successful direct
        // charge turns this off and marks the payment paid.
        var result = new ProcessPaymentResult
        {
            AllowStoringCreditCardNumber = true
        };
        // i̇yzico ayarlarini yükler
        var iyzicoSetting = await _settingService
            .LoadSettingAsync<IyzicoPaymentSettings>();

        // Expects a PaymentOrder entry already in the session, last updated by
        // GetPaymentInfoAsync. The order GUID is written into it so PostProcessPaymentAsync and
        // RefundAsync can find the row by OrderNumber.
        var paymentOrder = _httpContextAccessor.HttpContext.Session.Get<IyzicoPaymentPay>("PaymentOrder");

        paymentOrder.OrderNumber = processPaymentRequest.OrderGuid;
        await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);
        // The session holds a serialized copy, so the changed object must be written back, or the
        // next read would lack the order GUID.
        _httpContextAccessor.HttpContext.Session.Set("PaymentOrder", paymentOrder);

        // Force3D and the Secure3D setting together pick the path. Only when Force3D is 0 and
        // Secure3D is true is the card charged here. Otherwise the result stays pending and
        // PostProcessPaymentAsync runs the 3D Secure flow after the order is placed.
        var installmentInfo = _httpContextAccessor.HttpContext.Session.Get<InstallmentViewModel>("InstallmentViewModel");

        if (installmentInfo.Force3D == 0)
        {
            if (iyzicoSetting.Secure3D)
            {
                // The customer comes from the stored payment row, and the basket is built from
                // that customer's current shopping cart in this store.
                var customer = await _customerService.GetCustomerByIdAsync(paymentOrder.CustomerId);
                var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
                var cart = (await _shoppingCartService.GetShoppingCartAsync(customer,
                    ShoppingCartType.ShoppingCart, storeId)).ToList();
                
                // Card fields come straight from the request built by GetPaymentInfoAsync.
                // RegisterCard is 0, so no card registration is requested.
                var paymentCard = new PaymentCard
                {
                    CardHolderName = processPaymentRequest.CreditCardName,
                    CardNumber = processPaymentRequest.CreditCardNumber,
                    ExpireMonth = Helpers.EncodeExpireMonth(processPaymentRequest.CreditCardExpireMonth),
                    ExpireYear = processPaymentRequest.CreditCardExpireYear.ToString(),
                    Cvc = processPaymentRequest.CreditCardCvv2,
                    RegisterCard = 0
                };

                // PaidPrice is the installment total chosen in GetPaymentInfoAsync and may exceed
                // Price, which is the catalog sum of the cart; a null PaidPrice becomes 0. For
                // example, a 100.00 cart in 3 installments totalling 106.00 sends Price 100.00 and
                // PaidPrice 106.00.
                var total = paymentOrder.PaidPrice.GetValueOrDefault();
                var price = await CartItemSumPriceAsync(cart);
                // ConversationId carries the order GUID so the gateway response can be tied to the
                // order. The currency is the working currency the prices were converted into.
                CreatePaymentRequest request = new CreatePaymentRequest
                {
                    ConversationId = processPaymentRequest.OrderGuid.ToString(),
                    Currency = (await _workContext.GetWorkingCurrencyAsync()).CurrencyCode,
                    BasketId = paymentOrder.BasketId,
                    PaymentChannel = PaymentChannel.WEB.ToString(),
                    PaymentGroup = PaymentGroup.PRODUCT.ToString(),
                    Installment = paymentOrder.NumberOfInstallment,
                    PaidPrice = Helpers.ToString(total),
                    Buyer = await BuyerAsync(customer, await _addressService.GetAddressByIdAsync(customer.BillingAddressId.GetValueOrDefault())),
                    ShippingAddress = await ShippingAddressIyzicoAsync(await _addressService.GetAddressByIdAsync(customer.ShippingAddressId.GetValueOrDefault()), await _addressService.GetAddressByIdAsync(customer.BillingAddressId.GetValueOrDefault())),
                    BillingAddress = await BillingAddressIyzicoAsync(await _addressService.GetAddressByIdAsync(customer.BillingAddressId.GetValueOrDefault())),
                    BasketItems = await GetItemsAsync(cart),
                    Price = Helpers.ToString(price),
                };

                // the request is recorded before the card is attached, so no card number or CVC is stored
                paymentOrder.BankRequest = JsonConvert.SerializeObject(request);
                request.PaymentCard = paymentCard;

                // Saved before calling the gateway, so the row keeps the card-free request even if
                // Payment.Create throws.
                await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);
                // Payment.Create sends the charge without a 3D Secure step, using the API context
                // built from the freshly loaded settings.
                var payment = Payment.Create(request, iyzicoSetting.GetApiContext());

                // Status is compared with the exact lowercase strings "success" and "failure". Any
                // other value leaves the result pending with no error and the row unchanged.
                if (payment.Status.Equals("success"))
                {
                    result.NewPaymentStatus = PaymentStatus.Paid;
                    // The gateway PaymentId becomes the order's authorization transaction id and
                    // is also kept on the row for a same-day cancel in RefundAsync.
                    result.AuthorizationTransactionId = payment.PaymentId;

                    // On success the stored request, response and serialized card data are
                    // blanked, and the row is marked paid with the current UTC time. RefundAsync
                    // later compares this paid date with the current UTC day.
                    paymentOrder.PaymentId = payment.PaymentId;
                    paymentOrder.PaymentInfo = "";
                    paymentOrder.BankRequest = "";
                    paymentOrder.BankResponse = "";
                    paymentOrder.MarkAsPaid(DateTime.UtcNow);
                    await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);
                    // Copies each gateway transaction id onto the stored item with the same
                    // product id. BasketItem ids are product ids, so int.Parse succeeds for items
                    // built here. A product stored on two rows is matched against every gateway
                    // item with its id, and each row keeps the last one.
                    var paymentItems = await _iyzicoPaymentItemRepository.Table
                        .Where(py => py.IyzicoPaymentPayId == paymentOrder.Id).ToListAsync();
                    foreach (var item in paymentItems)
                    {
                        foreach (var paymentPaymentItem in payment.PaymentItems)
                        {
                            if (item.ProductId == int.Parse(paymentPaymentItem.ItemId))
                            {
                                item.PaymentTransactionId = paymentPaymentItem.PaymentTransactionId;
                                await _iyzicoPaymentItemRepository.UpdateAsync(item);
                            }
                        }
                    }

                    result.NewPaymentStatus = PaymentStatus.Paid;
                    result.AllowStoringCreditCardNumber = false;

                    // Both session entries are cleared so a later checkout starts without this
                    // payment's state.
                    _httpContextAccessor.HttpContext.Session.Set<IyzicoPaymentPay>("PaymentOrder", null);
                    _httpContextAccessor.HttpContext.Session.Set<InstallmentViewModel>("InstallmentViewModel", null);
                }

                // On failure the gateway's error message is added to the result errors, which
                // stops the platform from placing the order. The full response is kept on the row,
                // and the stored card data is blanked.
                if (payment.Status.Equals("failure"))
                {
                    paymentOrder.BankErrorMessage = payment.ErrorMessage;
                    paymentOrder.BankResponse = JsonConvert.SerializeObject(payment);
                    paymentOrder.PaymentInfo = "";
                    await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);
                    result.AddError(payment.ErrorMessage);
                }
            }
            else
            {
                // With no direct charge the pending result is returned unchanged. The card data
                // stays in PaymentInfo for PostProcessPaymentAsync to use.
                if (result.NewPaymentStatus == PaymentStatus.Pending)
                    result.AllowStoringCreditCardNumber = true;
            }
        }
        return result;
    }

    /// <summary>
    /// ödeme ayrıntılarını gösteren özet sayfasını işleme yerleştirme
    /// ödemeleri işlemeden önce kullanılır
    /// </summary>
    /// <param name="postProcessPaymentRequest"> Post ödeme işlenen talebi hakkında bilgi içeren istek nesnesi gönderme</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
    {
        // Runs after the order is placed and starts a 3D Secure payment when neither the order nor
        // its stored payment row is paid. Card data is read back from PaymentInfo. The initialize
        // call's HTML is put in the session and the browser is redirected to show it. When the
        // gateway returns no HTML, the order is cancelled and the customer is sent back to the
        // cart page with the error message.
        if (postProcessPaymentRequest.Order.PaymentStatus != PaymentStatus.Paid)
        {
            var iyzicoSetting = await _settingService.LoadSettingAsync<IyzicoPaymentSettings>();
            if (postProcessPaymentRequest.Order.PaymentStatus == PaymentStatus.Paid)
                return;
            // Finds the stored payment row by the order GUID written in ProcessPaymentAsync. A row
            // already marked paid after a direct charge skips the 3D flow.
            var paymentOrder = await _iyzicoPaymentPayRepository.Table.Where(paymentPay =>
                paymentPay.OrderNumber == postProcessPaymentRequest.Order.OrderGuid).FirstOrDefaultAsync();
            if (paymentOrder.StatusId != (int)PaymentStatus.Paid)
            {
                var customer = await _customerService.GetCustomerByIdAsync(postProcessPaymentRequest.Order.CustomerId);
                // Unlike the direct path, basket and price come from the placed order's items
                // instead of the cart.
                var orderItems = await _orderService.GetOrderItemsAsync(postProcessPaymentRequest.Order.Id);
                var total = paymentOrder.PaidPrice.GetValueOrDefault();
                var price = await OrderItemSumPriceAsync(orderItems);
                // PaymentInfo must still hold the JSON written by GetPaymentInfoAsync; it is
                // blanked as soon as the initialize call returns.
                var processPayment = JsonConvert.DeserializeObject<ProcessPaymentRequest>(paymentOrder.PaymentInfo);
                
                var paymentCard = new PaymentCard
                {
                    CardHolderName = processPayment.CreditCardName,
                    CardNumber = processPayment.CreditCardNumber,
                    ExpireMonth = Helpers.EncodeExpireMonth(processPayment.CreditCardExpireMonth),
                    ExpireYear = processPayment.CreditCardExpireYear.ToString(),
                    Cvc = processPayment.CreditCardCvv2,
                    RegisterCard = 0
                };

                // CallbackUrl sends the gateway's 3D Secure result back to the store's
                // PaymentInfo/Handler action on the secure store location.
                var request = new CreatePaymentRequest
                {
                    ConversationId = postProcessPaymentRequest.Order.OrderGuid.ToString(),
                    Currency = (await _workContext.GetWorkingCurrencyAsync()).CurrencyCode,
                    Installment = paymentOrder.NumberOfInstallment,
                    BasketId = paymentOrder.BasketId,
                    PaymentChannel = PaymentChannel.WEB.ToString(),
                    PaymentGroup = PaymentGroup.PRODUCT.ToString(),
                    Buyer = await BuyerAsync(customer, await _addressService.GetAddressByIdAsync(customer.BillingAddressId.GetValueOrDefault())),
                    ShippingAddress = await ShippingAddressIyzicoAsync(await _addressService.GetAddressByIdAsync(customer.ShippingAddressId.GetValueOrDefault()), await _addressService.GetAddressByIdAsync(customer.BillingAddressId.GetValueOrDefault())),
                    BillingAddress = await BillingAddressIyzicoAsync(await _addressService.GetAddressByIdAsync(customer.BillingAddressId.GetValueOrDefault())),
                    PaidPrice = Helpers.ToString(total),
                    Price = Helpers.ToString(price),
                    BasketItems = await GetBasketItemsAsync(orderItems),
                    CallbackUrl = _webHelper.GetStoreLocation(true) + "PaymentInfo/Handler"
                };

                // the request is recorded before the card is attached, and the card details are
                // dropped once the bank has them, so no card number or CVC stays stored
                paymentOrder.BankRequest = JsonConvert.SerializeObject(request);
                request.PaymentCard = paymentCard;
                // ThreedsInitialize.Create only starts 3D Secure; the charge completes when the
                // callback is handled, so the order stays unpaid here.
                var payment = ThreedsInitialize.Create(request, iyzicoSetting.GetApiContext());
                // The response is stored and PaymentInfo blanked before branching, so card data is
                // dropped whether or not initialization worked.
                paymentOrder.BankResponse = JsonConvert.SerializeObject(payment);
                paymentOrder.PaymentInfo = "";
                await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);
                string orderUrl;
                // A non-null HtmlContent means the gateway returned a page to show. It is kept in
                // the session under htmlContent for the PaymentInfo/TreeDContent action, and the
                // method returns so the cancel path below is skipped.
                if (payment.HtmlContent != null)
                {
                    _httpContextAccessor.HttpContext.Session.SetString("htmlContent", payment.HtmlContent);
                    orderUrl = _webHelper.GetStoreLocation(true) + "PaymentInfo/TreeDContent";
                    _httpContextAccessor.HttpContext.Response.Redirect(orderUrl);
                    return;
                }

                // Without HTML the order is undone through CancelOrder. The gateway's message, or
                // a fixed default, is then logged for the current customer.
                await CancelOrder(postProcessPaymentRequest.Order);
                var message = payment.ErrorMessage ?? "Ödeme Hatası Oluştu";
                await _logger.InformationAsync(message, null, await _workContext.GetCurrentCustomerAsync());
                // Uri.EscapeDataString keeps spaces and symbols in the message from breaking the
                // query string; for example, "a&b" becomes "a%26b".
                orderUrl = _webHelper.GetStoreLocation() +
                              "PaymentInfo/ProcessPaymentCart?message=" + Uri.EscapeDataString(message);
                _httpContextAccessor.HttpContext.Response.Redirect(orderUrl);
            }
        }
        
     }
    /// <summary>
    /// ödeme yöntemini gizlemek edilir
    /// </summary>
    /// <param name="cart">alışveriş sepet nesneleri</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// görev eşzamansız işlemni temsil eden
    /// The task result contains the value true - hide; false - display.
    /// Görev sonucu değer doğru içerir - gizlemek; yanlış - ekran
    /// </returns>
    public Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart)
    {
        //you can put any logic here
        //for example, hide this payment method if all products in the cart are downloadable
        //or hide this payment method if current customer is from certain country
        return Task.FromResult(false);
    }

    /// <summary>
    /// Gets additional handling fee
    /// Ek işlem ücreti alır
    /// </summary>
    /// <param name="cart">alışveriş sepet nesneleri</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the additional handling fee
    /// Görev sonucu ek taşıma ücreti içerir
    /// </returns>
    public async Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart)
    {
        // Delegates to the platform's fee calculation with the injected settings.
        // AdditionalFeePercentage chooses between a fixed fee and a percentage computed by the
        // platform. The install defaults of 0 and false give no fee.
        return await _orderTotalCalculationService.CalculatePaymentAdditionalFeeAsync(cart,
            _iyzicoPaymentSettings.AdditionalFee, _iyzicoPaymentSettings.AdditionalFeePercentage);
    }

    /// <summary>
    /// Capture payment
    /// Yakalama ödeme
    /// </summary>
    /// <param name="capturePaymentRequest">capture ödeme talebi hakkında bilgileri içeren ödeme isteği nesnesi</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// </returns>
    public Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
    {
        // Capture is not offered, in line with SupportCapture = false, so the platform receives an
        // error instead of a silent success.
        var result = new CapturePaymentResult();
        result.Errors = new[] { "Capture method not supported" };
        return Task.FromResult(result);
    }

    /// <summary>
    /// geri ödeme ödeme yapmak
    /// </summary>
    /// <param name="refundPaymentRequest">İstek gönder ödeme hakkında geri bilgileri içeren ödeme isteği nesnesi</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// </returns>
    public async Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
    {
        // Refunds through the gateway using the stored payment row found by order GUID. A partial
        // refund must equal the price of one stored item exactly. A full refund cancels the whole
        // payment on the UTC day it was paid, and otherwise refunds every item with its share of
        // the installment surcharge. Each confirmed operation is recorded in the refund
        // repository, and a result still pending at the end gets an error.
        var result = new RefundPaymentResult();
        var order = refundPaymentRequest.Order;
        // No row for the order GUID means no request is sent and the method ends with the error at
        // the bottom.
        var paymentOrder = await _iyzicoPaymentPayRepository.Table
            .Where(py => py.OrderNumber == order.OrderGuid).FirstOrDefaultAsync();
        if (paymentOrder != null)
        {
            if (refundPaymentRequest.IsPartialRefund)
            {
                // Example: with stored items priced 40.00 and 60.00, an AmountToRefund of 60.00
                // refunds the second item's transaction, while 50.00 matches no item and nothing
                // is refunded.
                var price = refundPaymentRequest.AmountToRefund;
                var paymentItems = await _iyzicoPaymentItemRepository.Table
                    .Where(py => py.IyzicoPaymentPayId == paymentOrder.Id).ToListAsync();
                foreach (var paymentItem in paymentItems)
                {
                    // Exact decimal equality, so 60.00 matches 60 but 59.99 does not; items with a
                    // null Price never match.
                    if (price == paymentItem.Price)
                    {
                        // A fresh 10-digit ConversationId is generated per request. The locale
                        // comes from the working language's SEO code, and the currency from the
                        // order's customer currency code.
                        var request = new CreateRefundRequest
                        {
                            ConversationId = CommonHelper.GenerateRandomDigitCode(10),
                            Locale = ((await _workContext
                                    .GetWorkingLanguageAsync())
                                .UniqueSeoCode)
                                .GetLocale(),
                            PaymentTransactionId = paymentItem.PaymentTransactionId,
                            Price = Helpers.ToString(price),
                            Ip = _webHelper.GetCurrentIpAddress(),
                            Currency = order.CustomerCurrencyCode.GetIyzicoCurrency()
                        };
                        var refund = Iyzipay.Model.Refund.Create(request, _iyzicoPaymentSettings.GetApiContext());
                        // Status is compared with the name of Status.SUCCESS as text. Any other
                        // status skips recording, and the loop moves on to the next item with the
                        // same price.
                        if (refund.Status == $"{Status.SUCCESS}")
                        {
                            var refundOrder = new IyzicoPaymentRefund
                            {
                                PaymentId = refund.PaymentId,
                                Amount = refund.Price.DecimalParse(),
                                CreatedOnUtc = DateTime.UtcNow,
                                CustomerId = order.CustomerId,
                                OrderId = order.Id,
                                PaymentTransactionId = refund.PaymentTransactionId
                            };
                            await _iyzicoPaymentRefundRepository.InsertAsync(refundOrder);
                            // PartiallyRefunded is set only after the gateway confirms, and
                            // RefundRequest keeps this request's JSON.
                            result.NewPaymentStatus = PaymentStatus.PartiallyRefunded;
                            paymentOrder.RefundRequest = JsonConvert.SerializeObject(request);
                            await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);
                            // one item of this price is refunded, not every item that costs the same
                            break;
                        }
                    }
                }
            }
            else
            {
                // If the payment was made on the current UTC calendar day, the whole payment is
                // cancelled by PaymentId in one call instead of item by item. A null PaidDate
                // takes the refund branch.
                if (paymentOrder.PaidDate != null && (paymentOrder.PaidDate.Value.Date == DateTime.UtcNow.Date))
                {
                    var request = new CreateCancelRequest()
                    {
                        ConversationId = CommonHelper.GenerateRandomDigitCode(10),
                        Locale = (await _workContext.GetWorkingLanguageAsync()).UniqueSeoCode.GetLocale(),
                        PaymentId = paymentOrder.PaymentId,
                        Ip = _webHelper.GetCurrentIpAddress()
                    };
                    var cancel = Cancel.Create(request, _iyzicoPaymentSettings.GetApiContext());

                    // The refund record stores the cancel's PaymentId in both id fields, because a
                    // cancel covers the whole payment and not a single item transaction.
                    if (cancel.Status == $"{Status.SUCCESS}")
                    {
                        var cancelRefund = new IyzicoPaymentRefund
                        {
                            PaymentId = cancel.PaymentId,
                            Amount = cancel.Price.DecimalParse(),
                            CreatedOnUtc = DateTime.UtcNow,
                            CustomerId = order.CustomerId,
                            OrderId = order.Id,
                            PaymentTransactionId = cancel.PaymentId
                        };
                        await _iyzicoPaymentRefundRepository.InsertAsync(cancelRefund);
                        paymentOrder.RefundRequest = JsonConvert.SerializeObject(request);
                        await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);

                        // A failed cancel leaves the result pending, which produces the error at
                        // the end; no item refunds are tried in its place.
                        result.NewPaymentStatus = PaymentStatus.Refunded;
                    }
                }
                else
                {
                    // Full refund after the payment day: each item is refunded separately, and the
                    // gap between PaidPrice and the sum of item prices is split evenly across the
                    // items.
                    var paymentItems = await _iyzicoPaymentItemRepository.Table
                        .Where(py => py.IyzicoPaymentPayId == paymentOrder.Id).ToListAsync();
                    decimal total = 0;
                    if (paymentOrder.PaidPrice != null) total = paymentOrder.PaidPrice.Value;
                    var refundTotal = paymentItems.Sum(x => x.Price);
                    // Example: PaidPrice 110.00 with items of 40.00 and 60.00 gives orderTotal
                    // 10.00 and 5.00 per item, so 45.00 and 65.00 are refunded.
                    var orderTotal = total - refundTotal;
                    var paymentItemsDifferencePrice = orderTotal / paymentItems.Count;
                    foreach (var paymentItem in paymentItems)
                    {
                        // An item with a null Price is sent with a refund amount of 0.
                        decimal refundPrice = 0;
                        if (paymentItem.Price != null)
                        {
                            if (paymentItemsDifferencePrice != null)
                                refundPrice = paymentItem.Price.Value + paymentItemsDifferencePrice.Value;
                        }

                        var request = new CreateRefundRequest
                        {
                            ConversationId = CommonHelper.GenerateRandomDigitCode(10),
                            Locale = (await _workContext.GetWorkingLanguageAsync()).UniqueSeoCode.GetLocale(),
                            PaymentTransactionId = paymentItem.PaymentTransactionId,
                            Price = Helpers.ToString(refundPrice),
                            Ip = _webHelper.GetCurrentIpAddress(),
                            Currency = order.CustomerCurrencyCode.GetIyzicoCurrency()
                        };
                        var refund = Iyzipay.Model.Refund.Create(request, _iyzicoPaymentSettings.GetApiContext());
                        // Each confirmed item adds its own refund record. The status becomes
                        // Refunded once any item succeeds, and RefundRequest ends up holding the
                        // last confirmed request.
                        if (refund.Status == $"{Status.SUCCESS}")
                        {
                            var refundOrder = new IyzicoPaymentRefund
                            {
                                PaymentId = refund.PaymentId,
                                Amount = refund.Price.DecimalParse(),
                                CreatedOnUtc = DateTime.UtcNow,
                                CustomerId = order.CustomerId,
                                OrderId = order.Id,
                                PaymentTransactionId = refund.PaymentTransactionId
                            };
                            await _iyzicoPaymentRefundRepository.InsertAsync(refundOrder);

                            result.NewPaymentStatus = PaymentStatus.Refunded;
                            paymentOrder.RefundRequest = JsonConvert.SerializeObject(request);
                            await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);
                        }
                    }
                }
            }
        }
        // Pending here means no branch reached a confirmed refund or cancel, so the platform is
        // told the refund failed.
        if (result.NewPaymentStatus == PaymentStatus.Pending)
            result.AddError("Nothing was refunded");
        return result;
    }

    /// <param name="voidPaymentRequest"> void could ödeme döndürmek için bir ödeme isteği hakkında bilgi içerir ödeme isteği nesnesi</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the void payment result
    /// Task sonuç geçersiz ödeme sonucu elde eden
    /// </returns>
    public Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
    {
        // Void is not offered, in line with SupportVoid = false.
        var result = new VoidPaymentResult
        {
            Errors = new[] { "Void payment not support" }
        };
        return Task.FromResult(result);
    }

    public Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // Recurring payments are rejected, in line with RecurringPaymentType.NotSupported.
        var result = new ProcessPaymentResult
        {
            Errors = new[] { "Recurring payment not supported" }
        };
        return Task.FromResult(result);
    }

    public Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest
        cancelPaymentRequest)
    {
        // Cancelling a recurring payment is rejected for the same reason, since none can exist
        // through this method.
        var result = new CancelRecurringPaymentResult
        {
            Errors = new[] { "Recurring payment not supported" }
        };
        return Task.FromResult(result);
    }

    public Task<bool> CanRePostProcessPaymentAsync(Order order)
    {
        // Always true, so the platform may call PostProcessPaymentAsync again for an unpaid order,
        // which repeats the 3D Secure redirect.
        return Task.FromResult(true);
    }

    /// <summary>
    /// Validates the card form by copying cardName, cardNumber, cardCvv, cardMonth and cardYear
    /// into a PaymentInfoModel and running PaymentInfoValidator. Each validation error becomes a
    /// warning, and an empty list means the form passed. The number is checked exactly as typed,
    /// while GetPaymentInfoAsync strips spaces from it afterwards.
    /// </summary>
    public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
    {
        // A null form throws before any validation runs.
        if (form == null)
            throw new ArgumentNullException(nameof(form));

        var warnings = new List<string>();

        var validator = new PaymentInfoValidator(_localizationService);
        var model = new PaymentInfoModel
        {
            CardholderName = form["cardName"],
            CardNumber = form["cardNumber"],
            CardCode = form["cardCvv"],
            ExpireMonth = form["cardMonth"],
            ExpireYear = form["cardYear"]
        };
        ValidationResult validationResult = validator.Validate(model);
        if (!validationResult.IsValid)
            warnings.AddRange(validationResult.Errors.Select(error => error.ErrorMessage));
        return Task.FromResult<IList<string>>(warnings);
    }

    /// <summary>
    /// Builds the ProcessPaymentRequest from the card form and updates the session PaymentOrder
    /// with the installment count, base price and installment total. It then stores the whole
    /// request as JSON in PaymentInfo so the card can be read later. The PaymentOrder entry must
    /// exist, and so must InstallmentViewModel whenever Total is posted. Fields that are missing or
    /// fail to parse keep their defaults.
    /// </summary>
    public async Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
    {
        // Spaces are removed from the card number, so "1234 5678" becomes "12345678".
        var processPaymentRequest = new ProcessPaymentRequest()
        {
            CreditCardType = form["CreditCardType"],
            CreditCardName = form["cardName"],
            CreditCardNumber = form["cardNumber"].ToString().Replace(" ", "").Trim(),
            CreditCardCvv2 = form["cardCvv"]
        };

        var paymentOrder = _httpContextAccessor.HttpContext.Session.Get<IyzicoPaymentPay>("PaymentOrder");
        var installmentInfo = _httpContextAccessor.HttpContext.Session.Get<InstallmentViewModel>("InstallmentViewModel");

        // int.TryParse guards month and year, so a value like "ab" leaves the request's default
        // instead of throwing.
        if (!string.IsNullOrWhiteSpace(form["cardMonth"]) && int.TryParse(form["cardMonth"], out var expireMonth))
        {
            processPaymentRequest.CreditCardExpireMonth = expireMonth;
        }

        if (!string.IsNullOrWhiteSpace(form["cardYear"]) && int.TryParse(form["cardYear"], out var expireYear))
        {
            processPaymentRequest.CreditCardExpireYear = expireYear;
        }

        // The installment count goes both to the payment row and into CustomValues, which the
        // platform keeps with the order. It must be set before the Total block, which matches
        // installment options on it.
        if (!string.IsNullOrWhiteSpace(form["NumberOfInstallments"]) &&
            int.TryParse(form["NumberOfInstallments"], out var installment))
        {
            paymentOrder.NumberOfInstallment = installment;
            processPaymentRequest.CustomValues.Add("Taksit", installment);
        }

        // decimal.TryParse uses the current culture, so the posted Total must use that culture's
        // decimal separator.
        if (!string.IsNullOrWhiteSpace(form["Total"]) && decimal.TryParse(form["Total"], out var total))
        {
            paymentOrder.Price = total;
            processPaymentRequest.CustomValues.Add("Ödeme Tutarı", total);
            // Picks the installment option whose count equals the chosen one; its TotalAmountValue
            // becomes PaidPrice and its excess over Total is recorded. Example: Total 100.00 with
            // 3 installments and an option total of 106.00 gives a difference of 6.00 and a
            // PaidPrice of 106.00. With no matching option, PaidPrice keeps its earlier value. Two
            // options with the same count would make CustomValues.Add throw on the repeated key.
            foreach (var item in installmentInfo.InstallmentItems)
            {
                if (item.Installment == paymentOrder.NumberOfInstallment)
                {
                    decimal vadeFark = item.TotalAmountValue - total;
                    processPaymentRequest.CustomValues.Add("Vade Farkı", vadeFark);
                    paymentOrder.PaidPrice = item.TotalAmountValue;
                }
            }
        }

        // Serializes the full request, card number and CVC included, onto the row and persists it.
        // ProcessPaymentAsync blanks it after a success or failure answer, and
        // PostProcessPaymentAsync blanks it after the 3D Secure initialize call.
        paymentOrder.PaymentInfo = JsonConvert.SerializeObject(processPaymentRequest);
        await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);
        // Written back to the session, because ProcessPaymentAsync reads the session copy and
        // needs the installment and price values.
        _httpContextAccessor.HttpContext.Session.Set("PaymentOrder", paymentOrder);
        return processPaymentRequest;
    }

    public Type GetPublicViewComponent()
    {
        // The platform renders PaymentInfoComponent as this method's card form during checkout.
        return typeof(PaymentInfoComponent);
    }

    public async Task<string> GetPaymentMethodDescriptionAsync()
    {
        // The text comes from a locale resource, so it follows the customer's language; install
        // seeds it for en-US and tr-TR.
        return await _localizationService.GetResourceAsync(
            "Plugins.Payments.IyzicoPayment.PaymentMethodDescription");
    }

    /// <summary>
    /// The support flags below must agree with the methods above: capture and void return errors,
    /// while full and partial refunds are both handled by RefundAsync.
    /// </summary>
    public bool SupportCapture => false;

    public bool SupportPartiallyRefund => true;

    public bool SupportRefund => true;

    public bool SupportVoid => false;

    public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;

    /// <summary>
    /// Redirection matches PostProcessPaymentAsync, which sends the browser to the 3D Secure page
    /// after the order is placed.
    /// </summary>
    public PaymentMethodType PaymentMethodType => PaymentMethodType.Redirection;

    /// <summary>
    /// False keeps the payment info step, which collects the card through PaymentInfoComponent.
    /// </summary>
    public bool SkipPaymentInfo => false;

    /// <summary>
    /// Builds the admin configuration link from the named route, using the current action context.
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        return _urlHelperFactory
            .GetUrlHelper(_actionContextAccessor.ActionContext)
            .RouteUrl(IyzicoPaymentDefault.ConfigurationRouteName);
    }

    #endregion

    #region Install / Uninstall

    /// <summary>
    /// kurulum yapar
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task InstallAsync()
    {
        //ödeme yöntemi ayarları ayarları ile eklenir
        var setting = new IyzicoPaymentSettings()
        {
            ApiKey = "YOUR_SANDBOX_API_KEY",
            SecretKey = "YOUR_SANDBOX_SECRET_KEY",
            CategoryBased = 0,
            Installment = true,
            AdditionalFee = 0,
            AdditionalFeePercentage = false,
            InstallmentOptions = "",
            ModeId = 10,
        };
        //ödeme yöntemi ayarları ayarları ile eklenir
        await _settingService.SaveSettingAsync(setting);
        //yerelleştirme kaynakları eklenir
        var allLanguages = await _languageService.GetAllLanguagesAsync();
        // Locale strings are seeded only for installed languages whose culture is en-US or tr-TR;
        // other languages get no strings from here.
        var enLanguage = allLanguages.FirstOrDefault(x => x.LanguageCulture == "en-US");
        // The error message keys end in gateway error codes or MdStatus values, so code holding a
        // returned code can build the key and get readable text.
        if (enLanguage != null)
        {
            // şablon işlemlerini tamamlayacak yerelleştirme dizeleri değiştiriliyor veya ekleniyor
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["plugins.payments.IyzicoPayment.Field.apikey"] = "Api Key",
                ["plugins.payments.IyzicoPayment.Field.apikey.hint"] = "Enter the Api Key Information You Get from Iyzico",
                ["plugins.payments.IyzicoPayment.Field.secretkey"] = "Security Key",
                ["plugins.payments.IyzicoPayment.Field.secretkey.hint"] =
                    "Security Key You Got From Iyzico",
                ["Plugins.Payments.IyzicoPayment.Field.Installment"] = "Will Installments Be Made?",
                ["Plugins.Payments.IyzicoPayment.Field.Installment.hint"] =
                    "Will Installments Be Made?",
                ["Plugins.Payments.IyzicoPayment.Field.InstallmentOptions"] =
                    "Category selection",
                ["Plugins.Payments.IyzicoPayment.Field.ModeId"] =
                    "Process type.",
                ["Plugins.Payments.IyzicoPayment.Field.ModeId.hint"] = "test or live",
                ["Plugins.Payments.IyzicoPayment.Field.AdditionalFee"] =
                    "Extra pay",
                ["Plugins.Payments.IyzicoPayment.Field.AdditionalFee.hint"] =
                    "Extra pay",
                ["Plugins.Payments.IyzicoPayment.Field.AdditionalFeePercentage"] =
                    "Additional Fee Apply Percent",
                ["Plugins.Payments.IyzicoPayment.Field.AdditionalFeePercentage.hint"] =
                    "Additional Fee Apply Percent",
                ["Plugins.Payments.IyzicoPayment.Field.PaymentInfo"] =
                    "Welcome Message",
                ["Plugins.Payments.IyzicoPayment.Field.PaymentInfo.hint"] =
                    "Welcome Message",

                ["Plugins.Payments.IyzicoPayment.Field.PaymentMethodDescription"] =
                    "Explanation",
                ["Plugins.Payments.IyzicoPayment.Field.PaymentMethodDescription.hint"] =
                    "Explanation",
                ["Plugins.Payments.IyzicoPayment.Field.Language"] =
                    "Language",
                ["Plugins.Payments.IyzicoPayment.Field.Language.hint"] =
                    "Language",
                ["Plugins.Payments.IyzicoPayment.storeinformation"] = "Iyzico Information",
                ["plugins.payments.iyzicopayment.expirationdate"] =
                    "Expiration date",
                ["plugins.payments.iyzicopayment.code"] = "Security Code(CVV)",
                ["plugins.payments.iyzicopayment.installmentnumber"] =
                    "Number of Installments",
                ["plugins.payments.iyzicopayment.price"] = "Monthly Amount",
                ["plugins.payments.iyzicopayment.totalprice"] =
                    "Total amount",
                ["plugins.payments.iyzicopayment.paymentmethoddescription"] =
                    "Payment by Credit Card",
                ["plugins.payments.iyzicopayment.month"] =
                    "Select Month",
                ["plugins.payments.iyzicopayment.year"] =
                    "Select Year",
                ["Plugins.Payments.IyzicoPayment.Field.Secure3D"] =
                    "Trade Without 3D",
                ["Plugins.Payments.IyzicoPayment.Field.Secure3D.Hint"] =
                    "Trade Without 3D",

                ["Plugins.Payments.IyzicoPayment.Field.CategoryBased"] =
                    "Category Number of Installments",
                ["Plugins.Payments.IyzicoPayment.Field.CategoryBased.Hint"] =
                    "Category Number of Installments",
                ["Plugins.payments.iyzicopayment.installmentempty"] =
                    "Cache",
                ["Plugins.Payments.IyzicoPayment.Installment"] =
                    "{0} installment",
                ["Plugins.Payments.IyzicoPayment.Installment.Message"] =
                    "Installments are available for your card.",
                ["Plugins.Payments.IyzicoPayment.Installment.Category.Message"] =
                    "A category in your cart allows a single payment only.",

                /*
                 * BKM kart paket yazılımınının ham verilerinden alınan glient tarafından belirlenen kodlar dir 
                 * Tüm kodlar için (https://dev.iyzipay.com/en/test-cards "Üye İşyeri Entegrasyon Hataları" tablosuna erişilebilir.
                 * */
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.8"] =
                    "IdentityNumber must be sent!", //111
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.12"] =
                    "Invalid card number!", //12
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.15"] =
                    "Cvc is invalid!", //15
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.17"] =
                    "ExpireYear and expireMonth are invalid!", //17
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.5152"] =
                    "Cannot pay with test credit cards!", //(15,17,12, 11,13,999)-status:success,errorCode:5152
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10005"] =
                    "Transaction not confirmed!", //Action not authorized
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10012"] =
                    "Invalid transaction!", //Invalid transaction
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10034"] =
                    "Scam Suspect", //Fraud Suspect
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10041"] =
                    "Lost card, confiscate card", //Lost card, confiscate card
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10043"] =
                    "Stolen card, confiscate card", //Stolen card, confiscate card
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10051"] =
                    "Insufficient card limit, insufficient balance!", //Insufficient credit card limit
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10054"] =
                    "Incorrect expiration date!", //Incorrect expriry date
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10057"] =
                    "Card owner cannot do this!", //Authorization transaction allow for c…, contact the company www.iyzico.com
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10058"] =
                    "Terminal is not authorized to perform this operation",
                //Authorization transaction allow for c…, contact the company www.iyzico.com
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10084"] =
                    "CVC2 information is incorrect",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10093"] =
                    "Your card is not available for online shopping. To open it, you can write ONAY and send the last 6 digits of the card to 3340.", //Authorization transaction allow for c…, contact the company www.iyzico.com
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10201"] =
                    "Card did not allow transaction", //Restricted card
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10204"] =
                    "A general error occurred during the payment process",
                //Prepaid card not accept installment
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10206"] =
                    "CVC length is invalid", //Corporate card not accept
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10207"] =
                    "Get approval from your bank", //High risk transaction
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10208"] =
                    "Merchant category code is incorrect", //Wrong merchant category
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10209"] =
                    "Card with blocked status", //Card block status
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10210"] =
                    "Incorrect CAVV information", //Cavv Information is wrong
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10211"] =
                    "Incorrect ECI information", //Eci information is wrong
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10213"] =
                    "BIN not found", //Bin not found
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10214"] =
                    "Communication or system error", //Wrong connectionSecurityCode
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10215"] =
                    "Invalid card number!", //Luhn check failed
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10216"] =
                    "Bank not found", //No card issuer found
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10217"] =
                    "Bank cards can only be used for 3D Secure transaction",
                //Only most secure transactions is allowed
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10219"] =
                    "Request to bank timed out", //Time out
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10222"] =
                    "Terminal installment processing disabled",
                //Installment transaction disable
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10223"] =
                    "End of day must be done", //Settlement in progress, try again shortly
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10225"] =
                    "Restricted card", //Restricted transaction
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10226"] =
                    "Exceeded allowed number of PIN entries!", //Excedeed allowed pin try
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10227"] =
                    "Invalid PIN", //Wrong Pin
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10228"] =
                    "Bank or terminal cannot process", //Issuer or terminal not support
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10229"] =
                    "Invalid expiration date", //Wrong expire date information
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10232"] =
                    "Invalid amount", //No allowed sale,refund operation
                ["Plugins.Payments.IyzicoPayment.Installment.Wrong"] =
                    "Invalid installment!",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.0"] =
                    "Invalid 3D Secure signature or verification",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.2"] =
                    "Card holder or Issuer not registered to 3D Secure network",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.3"] =
                    "Issuer is not registered to 3D secure network",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.4"] =
                    "Verification is not possible, card holder chosen to register later on system",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.5"] =
                    "Verification is not possbile",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.6"] =
                    "Verification is not possbile",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.7"] =
                    "System error",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.8"] =
                    "Unknown card",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.Not3DCallbackResource"] =
                    "Unknown resource",
                ["Plugins.Payments.PaymentIyzico.StoreInformation"] =
                    "Iyzico Settings",
            }, enLanguage.Id);
        }

        // The Turkish set repeats the same keys with Turkish text and is applied to the tr-TR
        // language id.
        var trLanguage = allLanguages.FirstOrDefault(x => x.LanguageCulture == "tr-TR");
        if (trLanguage != null)
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["plugins.payments.IyzicoPayment.Field.apikey"] = "Api Key",
                ["plugins.payments.IyzicoPayment.Field.apikey.hint"] = "Iyzico'dan Aldığınız Api Key Bilgisini Giriniz",
                ["plugins.payments.IyzicoPayment.Field.secretkey"] = "Güvenlik Anahtarı",
                ["plugins.payments.IyzicoPayment.Field.secretkey.hint"] =
                    "Güvenlik Anahtarı Iyzico'dan Aldığınız",
                ["Plugins.Payments.IyzicoPayment.Field.Installment"] = "Taksit Yapılacak mı?",
                ["Plugins.Payments.IyzicoPayment.Field.Installment.hint"] = "Taksit Yapılacak mı?",
                ["Plugins.Payments.IyzicoPayment.Field.InstallmentOptions"] =
                    "Kategori seçimi",
                ["Plugins.Payments.IyzicoPayment.Field.ModeId"] =
                    "işlem tipi.",
                ["Plugins.Payments.IyzicoPayment.Field.ModeId.hint"] = "Test yada canlı",
                ["Plugins.Payments.IyzicoPayment.Field.AdditionalFee"] =
                    "Ek ücret",
                ["Plugins.Payments.IyzicoPayment.Field.AdditionalFee.hint"] =
                    "Ek ücret Uygula",
                ["Plugins.Payments.IyzicoPayment.Field.AdditionalFeePercentage"] =
                    "Ek ücret Yüzde Uygula",
                ["Plugins.Payments.IyzicoPayment.Field.AdditionalFeePercentage.hint"] =
                    "Ek ücret Yüzde Uygula",
                ["Plugins.Payments.IyzicoPayment.Field.PaymentInfo"] =
                    "Karşılma Mesajı",
                ["Plugins.Payments.IyzicoPayment.Field.PaymentInfo.hint"] =
                    "Karşılama Mesajı",
                ["Plugins.Payments.IyzicoPayment.Field.PaymentMethodDescription"] =
                    "Açıklama",
                ["Plugins.Payments.IyzicoPayment.Field.PaymentMethodDescription.hint"] =
                    "Açıklama Mesajı",
                ["Plugins.Payments.IyzicoPayment.Field.Language"] =
                    "Language",
                ["Plugins.Payments.IyzicoPayment.Field.Language.hint"] =
                    "Language",
                ["Plugins.Payments.IyzicoPayment.storeinformation"] = "Iyzico Bilgiler",
                ["plugins.payments.iyzicopayment.expirationdate"] =
                    "Son Kullanma Tarihi",
                ["plugins.payments.iyzicopayment.code"] = "Güvenlik Kodu(CVV)",
                ["plugins.payments.iyzicopayment.installmentnumber"] =
                    "Taksit Sayısı",
                ["plugins.payments.iyzicopayment.price"] = "Aylık Tutar",
                ["plugins.payments.iyzicopayment.totalprice"] =
                    "Toplam Tutar",
                ["plugins.payments.iyzicopayment.paymentmethoddescription"] =
                    "Kredi Kartı İle Ödeme",
                ["plugins.payments.iyzicopayment.month"] =
                    "Ay Seçiniz",
                ["plugins.payments.iyzicopayment.year"] =
                    "Yıl Seçiniz",
                ["Plugins.Payments.IyzicoPayment.Field.Secure3D"] =
                    "3D Olmadan işlem Yap",
                ["Plugins.Payments.IyzicoPayment.Field.Secure3D.Hint"] =
                    "3D Olmadan işlem Yapılması için ",

                ["Plugins.Payments.IyzicoPayment.Field.CategoryBased"] =
                    "Kategori Taksit Sayısı",
                ["Plugins.Payments.IyzicoPayment.Field.CategoryBased.Hint"] =
                    "Kategori Taksit Sayısı",
                ["Plugins.payments.iyzicopayment.installmentempty"] =
                    "Peşin",
                ["Plugins.Payments.IyzicoPayment.Installment"] =
                    "{0} Taksit",
                ["Plugins.Payments.IyzicoPayment.Installment.Message"] =
                    "Kartınıza taksit yapılabilir.",
                ["Plugins.Payments.IyzicoPayment.Installment.Category.Message"] =
                    "Sepetinizdeki bir kategori yalnızca tek çekime izin verir.",


                /*
                 * BKM kart paket yazılımınının ham verilerinden alınan glient tarafından belirlenen kodlar dir 
                 * Tüm kodlar için (https://dev.iyzipay.com/en/test-cards "Üye İşyeri Entegrasyon Hataları" tablosuna erişilebilir.
                 * */
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.8"] =
                    "IdentityNumber gönderilmesi zorunludur!", //111
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.12"] =
                    "Kart numarası geçersizdir!", //12
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.15"] =
                    "Cvc geçersizdir!", //15
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.17"] =
                    "ExpireYear ve expireMonth geçersizdir!", //17
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.5152"] =
                    "Test kredi kartları ile ödeme yapılamaz!", //(15,17,12, 11,13,999)-status:success,errorCode:5152
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10005"] =
                    "işlem onaylanmadı!", //Action not authorized
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10012"] =
                    "Geçersiz işlem!", //Invalid transaction
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10034"] =
                    "Dolandırıcılık şüphesi", //Fraud Suspect
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10041"] =
                    "Kayıp kart, karta el koyunuz", //Lost card, confiscate card
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10043"] =
                    "çalıntı kart, karta el koyunuz", //Stolen card, confiscate card
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10051"] =
                    "Kart limiti yetersiz, yetersiz bakiye!", //Insufficient credit card limit
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10054"] =
                    "Son kullanma tarihi hatalı!", //Incorrect expriry date
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10057"] =
                    "Kart sahibi bu işlemi yapamaz!", //Authorization transaction allow for c…, contact the company www.iyzico.com
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10058"] =
                    "Terminalin bu işlemi yapmaya yetkisi yok",
                //Authorization transaction allow for c…, contact the company www.iyzico.com
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10084"] =
                    "CVC2 bilgisi hatalı",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10093"] =
                    "Kartınız internetten alışverişe kapalıdır. Açtırmak için ONAY yazıp kart son 6 haneyi 3340'a gönderebilirsiniz.", //Authorization transaction allow for c…, contact the company www.iyzico.com
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10201"] =
                    "Kart, işleme izin vermedi", //Restricted card
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10204"] =
                    "ödeme işlemi esnasında genel bir hata oluştu",
                //Prepaid card not accept installment
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10206"] =
                    "CVC uzunluğu geçersiz", //Corporate card not accept
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10207"] =
                    "Bankanızdan onay alınız", //High risk transaction
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10208"] =
                    "üye işyeri kategori kodu hatalı", //Wrong merchant category
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10209"] =
                    "Bloke statülğ kart", //Card block status
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10210"] =
                    "Hatalı CAVV bilgisi", //Cavv Information is wrong
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10211"] =
                    "Hatalı ECI bilgisi", //Eci information is wrong
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10213"] =
                    "BIN bulunamadı", //Bin not found
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10214"] =
                    "iletişim veya sistem hatası", //Wrong connectionSecurityCode
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10215"] =
                    "Geçersiz kart numarası!", //Luhn check failed
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10216"] =
                    "Bankası bulunamadı", //No card issuer found
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10217"] =
                    "Banka kartları sadece 3D Secure işleminde kullanılabilir",
                //Only most secure transactions is allowed
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10219"] =
                    "Bankaya gönderilen istek zaman aşımına uğradı", //Time out
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10222"] =
                    "Terminal taksitli işleme kapalı",
                //Installment transaction disable
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10223"] =
                    "Gün sonu yapılmalı", //Settlement in progress, try again shortly
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10225"] =
                    "Kısıtlı kart", //Restricted transaction
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10226"] =
                    "izin verilen PIN giriş sayısı aşılmış!", //Excedeed allowed pin try
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10227"] =
                    "Geçersiz PIN", //Wrong Pin
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10228"] =
                    "Banka veya terminal işlem yapamıyor", //Issuer or terminal not support
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10229"] =
                    "Son kullanma tarihi geçersiz", //Wrong expire date information
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.10232"] =
                    "Geçersiz tutar", //No allowed sale,refund operation
                ["Plugins.Payments.IyzicoPayment.Installment.Wrong"] =
                    "Geçersiz taksit!",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.0"] =
                    "3-D Secure imzası geçersiz veya doğrulama",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.2"] =
                    "Kart sahibi veya bankası sisteme kayıtlı değil",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.3"] =
                    "Kartın bankası sisteme kayıtlı değil",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.4"] =
                    "Doğrulama denemesi, kart sahibi sisteme daha sonra kayıt olmayı seçmiş",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.5"] =
                    "Doğrulama yapılamıyor",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.6"] =
                    "3-D Secure hatası",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.7"] =
                    "Sistem hatası",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.MdStatus.8"] =
                    "Bilinmeyen kart no",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.UnauthenticatedPayment"] =
                    "Dorulanamayan ödeme",
                ["Plugins.Payments.IyzicoPayment.ErrorMessage.Not3DCallbackResource"] =
                    "Bilinmeyen kaynak",
                ["Plugins.Payments.PaymentIyzico.StoreInformation"] =
                    "Iyzico Ayarları",
            }, trLanguage.Id);
        //mesajlar gönderilir
        await CreateMessageAsync();

        // Base installation runs last, after settings, locale strings and the notification are in
        // place.
        await base.InstallAsync();
    }

    /// <summary>
    /// kaldırır
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UninstallAsync()
    {
        //Bütün eklenen yerelleştirme ayarları kaldırılır
        await _localizationService.DeleteLocaleResourcesAsync("plugins.Payments.IyzicoPayment");
        // Removes the stored IyzicoPaymentSettings after the locale resources were deleted by name
        // prefix.
        await _settingService.DeleteSettingAsync<IyzicoPaymentSettings>();

        // Sends the uninstall wording of the notification before base uninstallation runs.
        await CreateMessageAsync(false);
        await base.UninstallAsync();
    }

    #endregion
}
