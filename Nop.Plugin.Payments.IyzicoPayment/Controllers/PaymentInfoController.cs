/*
 * Runs the card-payment part of checkout against the Iyzipay API, and the admin settings page for
 * it. GetInstallment prices the current cart and asks the API which installment plans the card BIN
 * allows. It then filters those plans by a single configured limit or by per-category limits,
 * stores the result in session under "InstallmentViewModel", and returns it as JSON. After 3-D
 * Secure, Handler receives the bank callback: ProcessThePayment confirms the payment, marks the
 * order paid and records transaction ids, while CancelOrder undoes a failed attempt by restoring
 * coupons and cart items and deleting the order. The two ConfigureAsync actions read and write the
 * settings per store scope, using the option lists built by InstallmentOptionsAsync and
 * LanguageOptionsAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Iyzipay.Model;
using Iyzipay.Request;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Http.Extensions;
using Nop.Data;
using Nop.Plugin.Payments.IyzicoPayment.Domains;
using Nop.Plugin.Payments.IyzicoPayment.Helper;
using Nop.Plugin.Payments.IyzicoPayment.Models;
using Nop.Plugin.Payments.PaymentIyzico.Models.Iyzico;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Payments.IyzicoPayment.Controllers;

public class PaymentInfoController : BasePaymentController
{
    #region Fields

    private readonly IPermissionService _permissionService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly ICurrencyService _currencyService;
    /// <summary>
    /// Settings injected for the current store. GetInstallment and ProcessThePayment read them
    /// directly, while the admin actions load their own copy for the chosen store scope.
    /// </summary>
    private readonly IyzicoPaymentSettings _iyzicoPaymentSettings;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILocalizationService _localizationService;
    private readonly ICategoryService _categoryService;
    private readonly IOrderService _orderService;
    private readonly IDiscountService _discountService;
    private readonly ICustomerService _customerService;
    private readonly IOrderProcessingService _orderProcessingService;
    private readonly INotificationService _notificationService;
    private readonly ILogger _logger;
    private readonly OrderSettings _orderSettings;
    /// <summary>
    /// Payment records keyed by the order GUID in OrderNumber. ProcessThePayment finds the record
    /// for an order and writes the bank's reply into it.
    /// </summary>
    private readonly IRepository<IyzicoPaymentPay> _iyzicoPaymentPayRepository;
    /// <summary>
    /// Per-product lines of a payment record, linked by IyzicoPaymentPayId. After a successful
    /// payment they receive the bank's per-item transaction id.
    /// </summary>
    private readonly IRepository<IyzicoPaymentItem> _iyzicoPaymentItemRepository;
    private readonly ISettingService _settingService;
    private readonly ILanguageService _languageService;
    #endregion


    #region Ctr
    public PaymentInfoController(IShoppingCartService shoppingCartService, IWorkContext workContext, IStoreContext storeContext, IOrderTotalCalculationService orderTotalCalculationService, ICurrencyService currencyService, IyzicoPaymentSettings iyzicoPaymentSettings, IHttpContextAccessor httpContextAccessor, ILocalizationService localizationService, ICategoryService categoryService, IOrderService orderService, IDiscountService discountService, ICustomerService customerService, IOrderProcessingService orderProcessingService, INotificationService notificationService, ILogger logger, OrderSettings orderSettings, IRepository<IyzicoPaymentPay> iyzicoPaymentPayRepository, IRepository<IyzicoPaymentItem> iyzicoPaymentItemRepository, IPermissionService permissionService, ISettingService settingService, ILanguageService languageService)
    {
        _shoppingCartService = shoppingCartService;
        _workContext = workContext;
        _storeContext = storeContext;
        _orderTotalCalculationService = orderTotalCalculationService;
        _currencyService = currencyService;
        _iyzicoPaymentSettings = iyzicoPaymentSettings;
        _httpContextAccessor = httpContextAccessor;
        _localizationService = localizationService;
        _categoryService = categoryService;
        _orderService = orderService;
        _discountService = discountService;
        _customerService = customerService;
        _orderProcessingService = orderProcessingService;
        _notificationService = notificationService;
        _logger = logger;
        _orderSettings = orderSettings;
        _iyzicoPaymentPayRepository = iyzicoPaymentPayRepository;
        _iyzicoPaymentItemRepository = iyzicoPaymentItemRepository;
        _permissionService = permissionService;
        _settingService = settingService;
        _languageService = languageService;
    }
    #endregion




    #region Methods

    /// <summary>
    /// Dil Seçenekleri
    /// </summary>
    /// <returns></returns>
    public async Task<List<LanguageOption>> LanguageOptionsAsync()
    {
        // Both branches give the same values 0, 1 and 2; only the labels change, and Turkish
        // labels are used only when the working language culture is exactly "tr-TR".
        var languageOption = new List<LanguageOption>();
        var workingLanguage = await _workContext.GetWorkingLanguageAsync();
        if (workingLanguage.LanguageCulture == "tr-TR")
        {
            languageOption.Add(new LanguageOption
            {
                Value = 0,
                Option = "Otomatik"
            });
            languageOption.Add(new LanguageOption
            {
                Value = 1,
                Option = "Türkçe"
            });
            languageOption.Add(new LanguageOption
            {
                Value = 2,
                Option = "İngilizce"

            });
        }
        else
        {
            languageOption.Add(new LanguageOption
            {
                Value = 0,
                Option = "Automatic"
            });
            languageOption.Add(new LanguageOption
            {
                Value = 1,
                Option = "Turkish"
            });
            languageOption.Add(new LanguageOption
            {
                Value = 2,
                Option = "English"

            });
        }

        return languageOption;
    }

    /// <summary>
    /// Taksit Seçeneklerini
    /// </summary>
    /// <param name="categoryBased"></param>
    /// <returns></returns>
    public async Task<List<InstallmentOption>> InstallmentOptionsAsync(bool categoryBased = false)
    {
        // Each value is the highest installment count allowed, with 0 for all options and 1 for a
        // single payment. GetInstallment maps these values to lists of allowed counts.
        var installmentOptions = new List<InstallmentOption>();
        var workingLanguage = await _workContext.GetWorkingLanguageAsync();
        if (workingLanguage.LanguageCulture == "tr-TR")
        {
            installmentOptions.Add(new InstallmentOption
            {
                Value = 0,
                Option = "Tüm Taksit Seçenekleri"


            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 1,
                Option = "Tek Çekim"
            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 2,
                Option = "2 Taksit'e Kadar"
            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 3,
                Option = "3 Taksit'e Kadar"
            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 6,
                Option = "6 Taksit'e Kadar"
            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 9,
                Option = "9 Taksit'e Kadar"
            });
            // Value 13 marks the category-based mode and appears only when the caller passes true.
            // The settings page does; CategoryOptionsAsync does not, so per-category choices never
            // include 13.
            if (categoryBased)
            {
                installmentOptions.Add(new InstallmentOption
                {
                    Value = 13,
                    Option = "KATEGORİ BAZLI"
                });
            }
        }
        else
        {
            installmentOptions.Add(new InstallmentOption
            {
                Value = 0,
                Option = "All Installment Options"


            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 1,
                Option = "One Shot (No Installment)"
            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 2,
                Option = "Up to 2 Installments"
            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 3,
                Option = "Up to 3 Installments"
            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 6,
                Option = "Up to 6 Installments"
            });
            installmentOptions.Add(new InstallmentOption
            {
                Value = 9,
                Option = "Up to 9 Installments"
            });
            if (categoryBased)
            {
                installmentOptions.Add(new InstallmentOption
                {
                    Value = 13,
                    Option = "CATEGORY BASED"
                });
            }
        }
        return installmentOptions;
    }

    /// <summary>
    /// Siparişi Sistemden Sil
    /// </summary>
    /// <param name="order"></param>
    /// <param name="message"></param>
    private async Task CancelOrder(Order order, string message = "")
    {
        // Coupons the customer used on this order are put back on the customer, so the retried
        // checkout can apply them again.
        var discountHistory = await _discountService.GetAllDiscountUsageHistoryAsync(customerId: order.CustomerId, orderId: order.Id);
        if (discountHistory.Count > 0)
        {
            foreach (var history in discountHistory)
            {
                // Re-applies the coupon code of each discount found in the history; this expects
                // every referenced discount to still exist.
                await _customerService.ApplyDiscountCouponCodeAsync(await _customerService.GetCustomerByIdAsync(order.CustomerId), (await _discountService.GetDiscountByIdAsync(history.DiscountId)).CouponCode);
            }
        }
        //Yeniden Alışveriş Sepetine Aktar
        await _orderProcessingService.ReOrderAsync(order);

        // The ?? operator replaces only null, so the fallback text is used only when a caller
        // passes null; the default argument "" leaves an empty message.
        var messageLog = message ?? "3d Doğrulaması Sonucu Ödeme Alınamadı ";
        // The second argument keeps the notification for the next request, so it survives the
        // redirect that callers issue afterwards.
        _notificationService.ErrorNotification($"3d Doğrulaması Sonucu Bir Hata Oldu Yeniden Deneyiniz{messageLog}", true);
        // The order is deleted only after this point, once its items have been copied back into
        // the cart by ReOrderAsync and its coupons restored.
        await _logger.InsertLogAsync(LogLevel.Warning, messageLog);
        //Siparişi Silme
        await _orderService.DeleteOrderAsync(order);
    }

    /// <summary>
    /// Siparişi Gerçekleştiriyoruz
    /// </summary>
    /// <param name="order">Sipariş Bilgileri</param>
    /// <param name="model"></param>
    /// <returns></returns>
    private async Task<bool> ProcessThePayment(Order order, Secure3DHandler model)
    {
        // Stays false unless the bank confirms the payment. On the failure path the order is
        // already cancelled before the method returns.
        var result = false;
        // The stored payment record is looked up by order GUID. Its PaidPrice becomes the order
        // total on success.
        var paymentOrder = await _iyzicoPaymentPayRepository.Table.Where(p => p.OrderNumber == order.OrderGuid)
            .FirstOrDefaultAsync();

        // ConversationId, PaymentId and ConversationData are copied straight from the 3-D Secure
        // callback form.
        var request = new CreateThreedsPaymentRequest
        {
            ConversationId = model.conversationId,
            PaymentId = model.paymentId,
            Locale = Helpers.GetLocale((await _workContext.GetWorkingCurrencyAsync()).CurrencyCode),
            ConversationData = model.conversationData
        };

        // Synchronous call to the payment API that completes the payment after 3-D Secure.
        var threedsPayment = ThreedsPayment.Create(request, Helpers.GetApiContext(_iyzicoPaymentSettings));

        // Only the exact text "success" counts as paid; any other status, including a different
        // casing, cancels the order.
        if (threedsPayment.Status.Equals("success"))
        {
            result = true;
            order.OrderStatus = OrderStatus.Pending;
            order.PaymentStatus = PaymentStatus.Paid;
            order.AuthorizationTransactionCode = threedsPayment.AuthCode;
            order.AuthorizationTransactionId = threedsPayment.PaymentId;
            order.AuthorizationTransactionResult = threedsPayment.FraudStatus.ToString();
            // The order total becomes the amount actually charged: a PaidPrice of 103.50 gives an
            // OrderTotal of 103.50, and a null PaidPrice gives 0.
            order.OrderTotal = paymentOrder.PaidPrice ?? 0;
            paymentOrder.PaymentId = threedsPayment.PaymentId;
            paymentOrder.MarkAsPaid(DateTime.UtcNow);
            paymentOrder.StatusId = (int)PaymentStatus.Paid;
            // Request data and earlier error text are cleared, so only the serialized bank reply
            // is kept on the record.
            paymentOrder.PaymentInfo = "";
            paymentOrder.BankResponse = JsonConvert.SerializeObject(threedsPayment);
            paymentOrder.BankErrorMessage = "";
            paymentOrder.BankRequest = "";
            await _iyzicoPaymentPayRepository.UpdateAsync(paymentOrder);
            // Loads the lines of this payment record once, so each item returned by the bank can
            // be matched in memory.
            var paymentItems = await _iyzicoPaymentItemRepository.Table.Where(py => py.IyzicoPaymentPayId == paymentOrder.Id)
                .ToListAsync();
            foreach (var item in threedsPayment.PaymentItems)
            {
                // ItemId is parsed as an int and compared with ProductId, so items must have been
                // sent with the numeric product id; a non-numeric ItemId throws FormatException.
                // If two lines share a product, only the first one is updated.
                var paymentItem = paymentItems.FirstOrDefault(x => x.ProductId == int.Parse(item.ItemId));
                // Returned items with no matching stored line are skipped.
                if (paymentItem is null)
                    continue;
                paymentItem.PaymentTransactionId = item.PaymentTransactionId;
                await _iyzicoPaymentItemRepository.UpdateAsync(paymentItem);
            }
            // Builds an internal note shaped like "Fraud:<status>--Taksit Sayısı:<count>",
            // followed by one "--ProductId_<i>:<id> -- PaymentId:<txn>" part for each returned
            // item.
            var orderNote = new OrderNote
            {
                OrderId = order.Id,
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow,
                Note = $"Fraud:{threedsPayment.FraudStatus}--Taksit Sayısı:{threedsPayment.Installment}"
            };
            for (var i = 0; i < threedsPayment.PaymentItems.Count; i++)
            {
                var item = threedsPayment.PaymentItems[i];
                orderNote.Note += $@"--ProductId_{i}:{item.ItemId} -- PaymentId:{item.PaymentTransactionId}";
            }
            await _orderService.InsertOrderNoteAsync(orderNote);
            // Card data is blanked on the order once payment succeeds, so none of it stays stored
            // with the order.
            order.CardCvv2 = string.Empty;
            order.CardName = string.Empty;
            order.CardNumber = string.Empty;
            order.CardExpirationYear = string.Empty;
            order.CardExpirationMonth = string.Empty;
            order.CardType = string.Empty;
            order.MaskedCreditCardNumber = string.Empty;
            order.AllowStoringCreditCardNumber = false;
            await _orderService.UpdateOrderAsync(order);
        }
        else
        {
            // On failure, CancelOrder restores coupons and cart, shows the bank's error message
            // and deletes the order.
            await CancelOrder(order, threedsPayment.ErrorMessage);
        }
        return result;
    }
    #endregion

    /// <summary>
    /// Ayarları Gösteriyoruz
    /// </summary>
    /// <returns></returns>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    [AutoValidateAntiforgeryToken]
    public async Task<IActionResult> ConfigureAsync()
    {
        //validate permission
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
            return AccessDeniedView();

        //load settings for a chosen store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Scope 0 loads the shared values; a positive scope loads the store's values, falling back
        // to shared ones.
        var settings = await _settingService.LoadSettingAsync<IyzicoPaymentSettings>(storeScope);

        // Passing true adds the category-based choice (value 13) to the dropdown.
        ViewBag.InstallmentOptions = await InstallmentOptionsAsync(true);
        ViewBag.LanguageOptions = await LanguageOptionsAsync();
        var model = new ConfigurationModel
        {
            SecretKey = settings.SecretKey,
            ApiKey = settings.ApiKey,
            AdditionalFee = settings.AdditionalFee,
            AdditionalFeePercentage = settings.AdditionalFeePercentage,
            Installment = settings.Installment,
            InstallmentOptions = settings.InstallmentOptions,
            ModeId = settings.ModeId,
            Language = settings.Language,
            CategoryBased = settings.CategoryBased,
            Secure3D = settings.Secure3D
        };
        // Override flags are read only for a specific store; with scope 0 they keep their
        // defaults.
        if (storeScope > 0)
        {
            model.Apikey_OverrideForStore = await _settingService
                .SettingExistsAsync(settings, x => x.ApiKey, storeScope);
            model.SecretKey_OverrideForStore = await _settingService
                .SettingExistsAsync(settings, x => x.SecretKey, storeScope);
            model.AdditionalFee_OverrideForStore = await _settingService
                .SettingExistsAsync(settings, x => x.AdditionalFee, storeScope);
            model.AdditionalFeePercentage_OverrideForStore = await _settingService
                .SettingExistsAsync(settings, x => x.AdditionalFeePercentage, storeScope);
            model.Installment_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.Installment, storeScope);
            model.ModeId_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ModeId, storeScope);
            model.InstallmentOption_OverrideForStore = await _settingService
                .SettingExistsAsync(settings, x => x.InstallmentOptions, storeScope);
            model.Language_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.Language, storeScope);
            model.Secure3D_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.Secure3D, storeScope);
            model.CategoryBased_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.CategoryBased, storeScope);
        }
        ViewBag.InstallmentOptions = await InstallmentOptionsAsync(true);
        return View("~/Plugins/Payments.IyzicoPayment/Views/Configure.cshtml", model);
    }

    /// <summary>
    /// Ayarları Kaydediyoruz
    /// </summary>
    /// <param name="model"></param>
    /// <param name="collection"></param>
    /// <returns></returns>
    [HttpPost]
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    [AutoValidateAntiforgeryToken]
    public async Task<IActionResult> ConfigureAsync(ConfigurationModel model, IFormCollection collection)
    {
        //validate permission
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
            return AccessDeniedView();
        // An invalid post re-renders through the GET action, which shows the stored settings
        // rather than the posted values.
        if (!ModelState.IsValid)
            return await ConfigureAsync();

        //load settings for a chosen store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<IyzicoPaymentSettings>(storeScope);

        //save settings
        settings.ApiKey = model.ApiKey;
        settings.SecretKey = model.SecretKey;
        settings.AdditionalFee = model.AdditionalFee;
        settings.AdditionalFeePercentage = model.AdditionalFeePercentage;
        settings.Installment = model.Installment;
        settings.ModeId = model.ModeId;
        settings.Language = model.Language;
        settings.CategoryBased = model.CategoryBased;
        settings.Secure3D = model.Secure3D;
        // In category-based mode the per-category limits come from raw form keys, not from the
        // model. In other modes, InstallmentOptions keeps its previous value.
        if (model.CategoryBased == 13)
        {
            var list = new Dictionary<string, string>();
            foreach (var item in collection.Keys)
            {
                // Only keys containing "CategoryInstallment" are used, matched with ordinal,
                // case-sensitive comparison.
                if (!item.Contains("CategoryInstallment", StringComparison.Ordinal))
                    continue;
                // The id is the text between the first '[' and the first ']'. For
                // "CategoryInstallment[15]", startIndex is 20 and endIndex is 22, which gives
                // categoryId "15".
                var startIndex = item.IndexOf("[", StringComparison.Ordinal) + 1;
                var endIndex = item.IndexOf("]", StringComparison.Ordinal);
                var categoryId = item.Substring(startIndex, endIndex - startIndex);

                // The value is kept as posted text. GetInstallment later reads this JSON as a
                // dictionary of int category id to int limit.
                list.Add(categoryId, collection[item]);
            }

            settings.InstallmentOptions = JsonConvert.SerializeObject(list);
        }

        // For a specific store, a setting whose override flag is off has its store-level value
        // removed so the shared value applies. With scope 0, every value is saved as shared.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiKey,
            model.Apikey_OverrideForStore, storeScope, true);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SecretKey,
            model.SecretKey_OverrideForStore, storeScope, true);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AdditionalFee,
            model.AdditionalFee_OverrideForStore, storeScope, true);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AdditionalFeePercentage,
            model.AdditionalFeePercentage_OverrideForStore, storeScope, true);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Installment,
            model.Installment_OverrideForStore, storeScope, true);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ModeId,
            model.ModeId_OverrideForStore, storeScope, true);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.InstallmentOptions,
            model.InstallmentOption_OverrideForStore, storeScope, true);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Language,
            model.Language_OverrideForStore, storeScope, true);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Secure3D,
            model.Secure3D_OverrideForStore, storeScope, true);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.CategoryBased,
            model.CategoryBased_OverrideForStore, storeScope, true);
        // The settings cache is cleared once, after all saves, so later requests read the new
        // values.
        await _settingService.ClearCacheAsync();
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        // Re-renders the page from the values just stored, together with the success notification.
        return await ConfigureAsync();
    }

    /// <summary>
    /// Taksit Miktarlarını Getiriyoruz.
    /// </summary>
    /// <param name="binNumber">Kart No</param>
    /// <returns></returns>
    [IgnoreAntiforgeryToken]
    public async Task<IActionResult> GetInstallment(string binNumber)
    {
        // Only published currencies take part in the check below.
        var currencies = (await _currencyService.GetAllCurrenciesAsync()).Where(c => c.Published).ToList();
        var customerCurrency = await _workContext.GetWorkingCurrencyAsync();
        var convertCurrency = false;
        // convertCurrency ends true when some published currency with rate 1 differs from the
        // customer's working currency. For example, TRY at rate 1 with a customer browsing in EUR
        // sets it, while browsing in TRY leaves it false.
        foreach (var currency in currencies)
        {
            if (currency.Rate != 1)
                continue;
            var primaryCurrency = await _currencyService.GetCurrencyByIdAsync(currency.Id);
            if (customerCurrency.Id == primaryCurrency.Id)
                continue;
            convertCurrency = true;
        }

        // The currency code "TRY" is shown as "TL"; every other code is shown unchanged.
        var installmentInfo = new InstallmentViewModel
        {
            TotalAmount = await Helpers.GetOrderTotalAsync(_shoppingCartService, _workContext, _storeContext, _orderTotalCalculationService, _currencyService, true, convertCurrency),
            CurrencyCode = ((await _workContext.GetWorkingCurrencyAsync()).CurrencyCode == "TRY")
                ? "TL"
                : (await _workContext.GetWorkingCurrencyAsync())
                .CurrencyCode
        };
        // The single-payment line is added first, so the early returns below still carry it.
        installmentInfo.AddCashRate(installmentInfo.TotalAmount, await _localizationService.GetResourceAsync("Plugins.Payments.IyzicoPayment.InstallmentEmpty"));
        var cartItems = await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart);
        // With installments turned off, only the base amount is stored in session and returned.
        if (!_iyzicoPaymentSettings.Installment)
        {
            _httpContextAccessor.HttpContext.Session.Set<InstallmentViewModel>("InstallmentViewModel", installmentInfo);
            return Json(installmentInfo);
        }
        // Without a BIN the API cannot be asked, so the same base result is returned.
        if (string.IsNullOrEmpty(binNumber))
        {
            _httpContextAccessor.HttpContext.Session.Set<InstallmentViewModel>("InstallmentViewModel", installmentInfo);
            return Json(installmentInfo);
        }

        // Locale is always TR and the conversation id is 10 random digits. Commas in the price
        // become dots, so 1234,50 under a comma-decimal culture is sent as "1234.50".
        var request = new RetrieveInstallmentInfoRequest
        {
            Locale = Locale.TR.ToString(),
            ConversationId = CommonHelper.GenerateRandomDigitCode(10),
            BinNumber = binNumber,
            Price = installmentInfo.TotalAmount.ToString().Replace(",", ".")
        };

        // The response is used only after the allowed installment counts have been chosen below.
        var response = InstallmentInfo.Retrieve(request, Helpers.GetApiContext(_iyzicoPaymentSettings));

        var installments = new List<int>();

        // Single-limit mode: CategoryBased holds one option value. 1 maps to [1]; 2, 3, 6 and 9
        // map to the counts up to that value; any other value, including 0, maps to
        // [1,2,3,6,9,12].
        if (_iyzicoPaymentSettings.CategoryBased != 13)
        {
            // A one-element list, so the loop below runs once.
            var installment = new List<int> { _iyzicoPaymentSettings.CategoryBased };
            foreach (var value in installment)
            {
                if (value != 1)
                {
                    installments = value switch
                    {
                        2 => new List<int> { 1, 2 },
                        3 => new List<int> { 1, 2, 3 },
                        6 => new List<int> { 1, 2, 3, 6 },
                        9 => new List<int> { 1, 2, 3, 6, 9 },
                        _ => new List<int> { 1, 2, 3, 6, 9, 12 }
                    };
                }
                else
                {
                    // حذف لیست قبلی در صورت وجود
                    if (installments.Count > 0)
                    {
                        installments = new List<int>();
                    }
                    installments.Add(1);
                    break;
                }
            }
        }
        else
        {
            // Category mode: the stored JSON maps category id to limit value.
            var installmentOptions = JsonConvert.DeserializeObject<Dictionary<int, int>>(_iyzicoPaymentSettings.InstallmentOptions);
            var installment = new Dictionary<int, int>();
            // Collects the limit of every configured category found on any cart product. A
            // category shared by several products is written again with the same value.
            foreach (var item in cartItems)
            {
                var categories = await _categoryService.GetProductCategoriesByProductIdAsync(item.ProductId);
                foreach (var cat in categories)
                {
                    if (installmentOptions.ContainsKey(cat.CategoryId))
                    {
                        installment[cat.CategoryId] = installmentOptions[cat.CategoryId];
                    }
                }
            }
            // Sorting ascending lets the most restrictive category decide: categories set to 6 and
            // 3 give [1,2,3], and any category set to 1 gives a single payment plus a category
            // message.
            var sortedInstallments = installment.OrderBy(x => x.Value);

            // Only the first, smallest pair is used, because both branches break. If no cart
            // category is configured, installments stays empty and no installment items are added
            // below.
            foreach (var (key, value) in sortedInstallments)
            {
                if (value != 1)
                {
                    installments = value switch
                    {
                        2 => new List<int> { 1, 2 },
                        3 => new List<int> { 1, 2, 3 },
                        6 => new List<int> { 1, 2, 3, 6 },
                        9 => new List<int> { 1, 2, 3, 6, 9 },
                        _ => new List<int> { 1, 2, 3, 6, 9, 12 }
                    };
                    break;
                }
                // حذف لیست قبلی در صورت وجود
                if (installments.Count > 0)
                {
                    installments = new List<int>();
                }
                installmentInfo.Message = await _localizationService.GetResourceAsync("Plugins.Payments.IyzicoPayment.Installment.Category.Message");
                installments.Add(1);
                break;
            }
        }


        // Success is checked by comparing against the enum name as text, and the reply must
        // contain at least one detail.
        if (response.Status == $"{Status.SUCCESS}" && response.InstallmentDetails.Any())
        {
            // Card type, association and family are taken from the first detail only.
            installmentInfo.CardType = response.InstallmentDetails[0].CardType;
            installmentInfo.CardAssociation = response.InstallmentDetails[0].CardAssociation;
            installmentInfo.CardFamily = response.InstallmentDetails[0].CardFamilyName;
            if (response.InstallmentDetails[0].Force3Ds != null)
                installmentInfo.Force3D = response.InstallmentDetails[0].Force3Ds.Value;
            // With a single price there is no plan to offer, so only the base line remains.
            if (response.InstallmentDetails[0].InstallmentPrices.Count > 1)
            {
                foreach (var (item, index) in response.InstallmentDetails[0].InstallmentPrices.Select((item, index) => (item, index)))
                {
                    // Index 0 is skipped, and only counts in the allowed list are kept. For
                    // example, allowed [1,2,3] with API prices for 1, 2, 3, 6 and 9 adds items for
                    // 2 and 3.
                    if (!installments.Contains(Convert.ToInt32(item.InstallmentNumber)) || index == 0)
                        continue;
                    // The text fields append the currency code to the API's price strings (e.g.
                    // "105.50TL"); the Value fields hold the parsed decimals.
                    installmentInfo.InstallmentItems.Add(new InstallmentViewModel.InstallmentItem
                    {
                        Text = string.Format(await _localizationService.GetResourceAsync("Plugins.Payments.IyzicoPayment.Installment"), item.InstallmentNumber),
                        Installment = Convert.ToInt32(item.InstallmentNumber),
                        Amount = item.Price + installmentInfo.CurrencyCode,
                        AmountValue = Helpers.ToDecimal(item.Price),
                        TotalAmount = item.TotalPrice + installmentInfo.CurrencyCode,
                        TotalAmountValue = Helpers.ToDecimal(item.TotalPrice)
                    });
                }
                installmentInfo.Message = await _localizationService.GetResourceAsync("Plugins.Payments.IyzicoPayment.Installment.Message");
            }
        }

        // The final result is stored in session for later checkout steps and also returned as
        // JSON.
        _httpContextAccessor.HttpContext.Session.Set("InstallmentViewModel", installmentInfo);
        return Json(installmentInfo);
    }

    /// <summary>
    /// Ödemeyi Gerçekleştiriyoruz.
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public async Task<IActionResult> Handler([FromForm] Secure3DHandler model)
    {
        // conversationId carries the order GUID; new Guid throws FormatException for a value that
        // is not a GUID.
        var order = await _orderService.GetOrderByGuidAsync(new Guid(model.conversationId));
        // A missing or already-paid order goes back to checkout without running the payment again,
        // so a repeated callback leaves a paid order untouched.
        if (order is null || order.PaymentStatus == PaymentStatus.Paid)
            return _orderSettings.OnePageCheckoutEnabled ? RedirectToAction("OnePageCheckout", "Checkout") : RedirectToAction("PaymentMethod", "Checkout", new { message = "" });
        // Any callback status other than "success" cancels the order, with mdStatus as the
        // message.
        if (model.status == "success")
        {
            // When this returns false, ProcessThePayment has already cancelled the order, so
            // control falls through to the checkout redirect.
            var result = await ProcessThePayment(order, model);
            if (result)
            {
                // Clears the session values used during this attempt. "htmlContent" is only
                // emptied if present, not removed.
                _httpContextAccessor.HttpContext.Session.Set<InstallmentViewModel>("InstallmentViewModel", null);
                _httpContextAccessor.HttpContext.Session.Set<IyzicoPaymentPay>("PaymentOrder", null);
                if (_httpContextAccessor.HttpContext.Session.Keys.Contains("htmlContent"))
                {
                    _httpContextAccessor.HttpContext.Session.SetString("htmlContent", "");
                }
                // A successful payment lands on the completed page for this order.
                return RedirectToAction("Completed", "Checkout", new { orderId = order.Id });

            }
        }
        else
            await CancelOrder(order, model.mdStatus);
        // The target depends on whether one-page checkout is enabled.
        return _orderSettings.OnePageCheckoutEnabled ? RedirectToAction("OnePageCheckout", "Checkout") : RedirectToAction("PaymentMethod", "Checkout", new { message = "" });
    }

    /// <summary>
    /// Siparişi Mesajla Gönderiyoruz
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public IActionResult ProcessPaymentCart(string message)
    {
        // Falls back to a fixed Turkish error text when no message is given.
        _notificationService.ErrorNotification(string.IsNullOrEmpty(message)
            ? "Bir Hata Oluştu Yeniden Deneyin"
            : message);
        return _orderSettings.OnePageCheckoutEnabled ? RedirectToAction("OnePageCheckout", "Checkout") : RedirectToAction("PaymentMethod", "Checkout", new { message = "" });
    }

    /// <summary>
    /// 3dSecure sonrasında html içerğini basıyoruz.
    /// </summary>
    /// <returns></returns>
    public async Task<IActionResult> TreeDContent()
    {
        // Serves the 3-D Secure HTML stored in session. An empty string still counts as present
        // and is returned as an empty page.
        if (_httpContextAccessor.HttpContext.Session.Keys.Contains("htmlContent"))
        {
            var response = _httpContextAccessor.HttpContext.Session.GetString("htmlContent");
            if (response != null) return Content(response, "text/html");
        }
        // Without stored HTML and without a payment record in session, nothing is cancelled and
        // the user returns to the cart.
        var paymentOrder = _httpContextAccessor.HttpContext.Session.Get<IyzicoPaymentPay>("PaymentOrder");
        if (paymentOrder is null)
            return RedirectToAction("Cart", "ShoppingCart");
        // Otherwise the order behind the stored payment record is cancelled, which restores cart
        // and coupons and deletes the order, and the event is logged as an error.
        var order = await _orderService.GetOrderByGuidAsync(paymentOrder.OrderNumber);
        await CancelOrder(order, "TreeDContent Boş Geldi");
        await _logger.InsertLogAsync(LogLevel.Error, "TreeDContent Boş Geldi");
        return RedirectToAction("Cart", "ShoppingCart");
    }
    /// <summary>
    /// Kategori Seçeneklerini Çağırıyoruz.
    /// </summary>
    /// <returns></returns>
    public async Task<JsonResult> CategoryOptionsAsync()
    {
        // The stored per-category limits are read for the active store scope.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var categoryInstallment = new CategoryInstallmentOption();
        var categories = new List<CategoryOption>();
        // Every category is reduced to its id and name.
        var allCategories = await _categoryService.GetAllCategoriesAsync();
        foreach (var item in allCategories)
        {
            var category = new CategoryOption
            {
                Id = item.Id,
                Name = item.Name
            };
            categories.Add(category);
        }

        categoryInstallment.CategoryOptions = categories;
        // The stored JSON string is passed through as is, not parsed.
        categoryInstallment.CategoryInstallment = (await _settingService.LoadSettingAsync<IyzicoPaymentSettings>(storeScope)).InstallmentOptions;
        // Called without arguments, so the category-based value 13 is left out of the per-category
        // choices.
        categoryInstallment.InstallmentOptions = await InstallmentOptionsAsync();
        return Json(categoryInstallment);
    }
}
