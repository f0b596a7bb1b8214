/*
 * Runs checkout through the Iyzipay payment gateway in a nopCommerce store, and provides the admin
 * page that stores the plugin's settings. The checkout path passes through the session.
 * PaymentInfoAsync reads the form-initialization result and the order stored in the session,
 * writes a local payment row and its item rows keyed by the form token, and renders the hosted
 * form. The gateway then posts that token to CallbackConfirmAsync, which fetches the result,
 * updates the local rows and the order, and redirects to OrderConfirm or CancelOrder. Both of
 * those actions find the order through the "Order" session entry, so they only work while that
 * entry is still set.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Iyzipay.Model;
using Iyzipay.Request;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Http.Extensions;
using Nop.Plugin.Payments.PaymentIyzico.Domains;
using Nop.Plugin.Payments.PaymentIyzico.Enums;
using Nop.Plugin.Payments.PaymentIyzico.Helpers;
using Nop.Plugin.Payments.PaymentIyzico.Models;
using Nop.Plugin.Payments.PaymentIyzico.Models.Iyzico;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Linq;
using Nop.Data;

namespace Nop.Plugin.Payments.PaymentIyzico.Controllers
{
    /// <summary>
    /// One MVC controller serves both the admin configuration page and the storefront checkout
    /// endpoints. All collaborators arrive through the constructor and are kept in read-only
    /// fields.
    /// </summary>
    public class PaymentIyzicoController : BasePluginController
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        private readonly IWorkContext _workContext;
        private readonly ICustomerService _customerService;
        private readonly IStoreContext _storeContext;
        private readonly INotificationService _notificationService;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IOrderService _orderService;
        private readonly ILogger _logger;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly ICategoryService _categoryService;
        /// <summary>
        /// The injected settings instance is what the storefront actions use for Popup and the API
        /// context. The admin actions instead load a fresh copy for the active store scope through
        /// _settingService.
        /// </summary>
        private readonly PaymentIyzicoSettings _paymentIyzicoSettings;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILanguageService _languageService;
        private readonly IDiscountService _discountService;
        private readonly IWorkflowMessageService _workflowMessageService;
        /// <summary>
        /// The local record of each checkout attempt. CallbackConfirmAsync looks it up by Token,
        /// and its item rows are matched by ProductId together with IyzicoPaymentId.
        /// </summary>
        private readonly IRepository<PaymentIyzicoItem> _iyzicoPaymentItemRepository;
        private readonly IRepository<PaymentIyzicoPay> _iyzicoPaymentRepository;
        private readonly IProductService _productService;
        /// <summary>
        /// Only OnePageCheckoutEnabled is read, to choose which checkout route CancelOrder returns
        /// the shopper to.
        /// </summary>
        private readonly OrderSettings _orderSettings;

        #endregion

        #region Constructor
        public PaymentIyzicoController(ILocalizationService localizationService,
            IPermissionService permissionService,
            ISettingService settingService,
            IWorkContext workContext,
            ICustomerService customerService,
            IStoreContext storeContext,
            INotificationService notificationService,
            IPaymentPluginManager paymentPluginManager,
            IOrderService orderService,
            ILogger logger,
            IOrderProcessingService orderProcessingService,
            ICategoryService categoryService,
            IHttpContextAccessor httpContextAccessor,
            PaymentIyzicoSettings paymentIyzicoSettings,
            ILanguageService languageService,
            IDiscountService discountService, 
            IWorkflowMessageService workflowMessageService,
            IRepository<PaymentIyzicoItem> iyzicoPaymentItemRepository, 
            IRepository<PaymentIyzicoPay> iyzicoPaymentRepository,
            IProductService productService, 
            OrderSettings orderSettings)
        {
            _localizationService = localizationService;
            _permissionService = permissionService;
            _settingService = settingService;
            _workContext = workContext;
            _customerService = customerService;
            _storeContext = storeContext;
            _notificationService = notificationService;
            _paymentPluginManager = paymentPluginManager;
            _orderService = orderService;
            _logger = logger;
            _orderProcessingService = orderProcessingService;
            _categoryService = categoryService;
            _httpContextAccessor = httpContextAccessor;
            _paymentIyzicoSettings = paymentIyzicoSettings;
            _languageService = languageService;
            _discountService = discountService;
            _workflowMessageService = workflowMessageService;
            _iyzicoPaymentItemRepository = iyzicoPaymentItemRepository;
            _iyzicoPaymentRepository = iyzicoPaymentRepository;
            _productService = productService;
            _orderSettings = orderSettings;
        }
        #endregion
        #region Methods

        #region Private Methods
        /// <summary>
        /// Builds the three language choices for the admin dropdown. The values 0, 1 and 2 are the
        /// same in both branches, so the stored setting does not depend on the admin's display
        /// language; only the labels change.
        /// </summary>
        public async Task<List<LanguageOption>> LanguageOptionsAsync()
        {
            List<LanguageOption> languageOption = new ();

            // Plain string equality is ordinal and case-sensitive, so only the exact culture
            // "tr-TR" gets Turkish labels. A culture such as "tr" or "tr-tr" falls through to
            // English.
            if ((await _workContext.GetWorkingLanguageAsync()).LanguageCulture == "tr-TR")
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
        /// Returns the installment choices with values 0, 1, 2, 3, 6 and 9 in either language, so a
        /// saved value means the same thing whatever language it was saved under. The admin page
        /// passes true to get a seventh entry. CategoryOptionsAsync uses the default false, so the
        /// per-category dropdowns cannot offer that extra entry.
        /// </summary>
        public async Task<List<InstallmentOption>> InstallmentOptionsAsync(bool categoryBased = false)
        {
            List<InstallmentOption> installmentOptions = new ();

            if ((await _workContext.GetWorkingLanguageAsync()).LanguageCulture == "tr-TR")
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

                // The extra entry with value 13 is added only on request, and only at the end of
                // the list, after the fixed choices.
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
        /// Records a payment attempt before the gateway result is known. PaymentId null and
        /// Installment 0 are placeholders that CallbackConfirmAsync overwrites on success. BasketId
        /// holds the order GUID as text, which the callback turns back into a Guid to find the
        /// order.
        /// </summary>
        private async Task AddIyzicoPaymentAsync(Order order, string token)
        {
            // The customer id comes from the current work context, not from order.CustomerId, so
            // the row belongs to whoever is signed in during this request.
            var customerId = (await _workContext.GetCurrentCustomerAsync()).Id;

            var iyzicoPayment = new PaymentIyzicoPay
            {
                CustomerId = customerId,
                BasketId = order.OrderGuid.ToString(),
                PaymentId = null,
                Price = order.OrderSubtotalInclTax,
                PaidPrice = order.OrderTotal,
                Installment = 0,
                Token = token,
                CreatedOnUtc = DateTime.UtcNow
            };
            // The item rows below store iyzicoPayment.Id, so this insert must come before the
            // loop.
            await _iyzicoPaymentRepository.InsertAsync(iyzicoPayment);

            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
            foreach (var orderItem in orderItems)
            {
                var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
                // One item row is written per order line. Price is the unit price and PaidPrice
                // the line total: 2 units at 50 give Price 50 and PaidPrice 100. Type is the
                // PHYSICAL or VIRTUAL enum name as text, chosen by whether the product ships.
                await _iyzicoPaymentItemRepository.InsertAsync(new PaymentIyzicoItem
                {
                    IyzicoPaymentId = iyzicoPayment.Id,
                    PaymentTransactionId = null,
                    ProductId = orderItem.ProductId,
                    Price = orderItem.UnitPriceInclTax,
                    PaidPrice = orderItem.PriceInclTax,
                    Type = product.IsShipEnabled ? $"{BasketItemType.PHYSICAL}" : $"{BasketItemType.VIRTUAL}",
                    CreatedOnUtc = DateTime.UtcNow
                });
            }
        }

        #endregion

        #region Actions
        /*Admin Config PAGE***********************************************/
        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        [AutoValidateAntiforgeryToken]
        public async Task<IActionResult> ConfigureAsync()
        {
            // Both configuration actions require the manage-payment-methods permission before
            // reading or writing anything.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
                return AccessDeniedView();

            // A scope of 0 means settings shared by all stores. A positive value loads that
            // store's values over the shared ones, and also enables the override flags below.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PaymentIyzicoSettings>(storeScope);
            ViewBag.InstallmentOptions = await InstallmentOptionsAsync(true);
            ViewBag.LanguageOptions = await LanguageOptionsAsync();

            var model = new ConfigurationModel
            {
                SecretKey = settings.SecretKey,
                Popup = settings.Popup,
                ApiKey = settings.ApiKey,
                AdditionalFee = settings.AdditionalFee,
                AdditionalFeePercentage = settings.AdditionalFeePercentage,
                Installment = settings.Installment,
                InstallmentOptions = settings.InstallmentOptions,
                ModeId = settings.ModeId,
                PaymentInfo = settings.PaymentInfo,
                Language = settings.Language,
                NopCommerceNumber = settings.NopCommerceNumber,
                PaymentMethodDescription = settings.PaymentMethodDescription
            };

            // Fills one locale entry per language with the localized PaymentInfo and
            // PaymentMethodDescription values, read with store id 0.
            await AddLocalesAsync(_languageService, model.Locales, async (locale, languageId) =>
            {
                locale.PaymentInfo = await _localizationService.GetLocalizedSettingAsync(settings,
                    x => x.PaymentInfo, languageId, 0, false, false);
                locale.PaymentMethodDescription = await _localizationService.GetLocalizedSettingAsync(settings,
                    x => x.PaymentMethodDescription, languageId, 0, false, false);
            });

            // Override checkboxes matter only when a specific store is being edited. At scope 0
            // they keep their defaults.
            if (storeScope > 0)
            {
                model.Apikey_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
                model.SecretKey_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.SecretKey, storeScope);
                model.Popup_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.Popup, storeScope);
                model.AdditionalFee_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.AdditionalFee, storeScope);
                model.AdditionalFeePercentage_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.AdditionalFeePercentage, storeScope);
                model.Installment_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.Installment, storeScope);
                model.ModeId_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.ModeId, storeScope);
                model.InstallmentOption_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.InstallmentOptions, storeScope);
                model.PaymentInfo_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.PaymentInfo, storeScope);
                model.Language_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.Language, storeScope);
                model.PaymentMethodDescription_OverrideForStore =
                    await _settingService.SettingExistsAsync(settings, x => x.PaymentMethodDescription, storeScope);
            }

            ViewBag.InstallmentOptions = await InstallmentOptionsAsync(true);

            // A plugin view has to be addressed by its full path, since it is outside the normal
            // view search locations.
            return View("~/Plugins/Payments.PaymentIyzico/Views/Configure.cshtml", model);
        }

        /// <summary>
        /// Saves the posted configuration. Plain values are copied onto the loaded settings first,
        /// and the category JSON is rebuilt when needed. Each value is then saved per store, the
        /// cache is cleared, localized texts are saved, and the page is re-rendered by calling the
        /// GET action.
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        [AutoValidateAntiforgeryToken]
        [HttpPost]
        public async Task<IActionResult> ConfigureAsync(ConfigurationModel model, IFormCollection collection)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
                return AccessDeniedView();

            // Re-rendering through the GET action builds a new model from the stored settings, so
            // the posted values are not shown back.
            if (!ModelState.IsValid)
                return await ConfigureAsync();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PaymentIyzicoSettings>(storeScope);

            settings.ApiKey = model.ApiKey;
            settings.SecretKey = model.SecretKey;
            settings.Popup = model.Popup;
            settings.AdditionalFee = model.AdditionalFee;
            settings.AdditionalFeePercentage = model.AdditionalFeePercentage;
            settings.Installment = model.Installment;
            settings.ModeId = model.ModeId;
            settings.PaymentInfo = model.PaymentInfo;
            settings.PaymentMethodDescription = model.PaymentMethodDescription;
            settings.Language = model.Language;
            settings.NopCommerceNumber = model.NopCommerceNumber;

            // InstallmentOptions is rebuilt only when the custom mode is chosen. In every other
            // mode the loaded value is kept as it was, because model.InstallmentOptions is never
            // copied across.
            if (model.Installment == (int)PaymentIyzicoInstallmentType.Custom)
            {
                var list = new Dictionary<string, string>();
                foreach (var item in collection.Keys)
                {
                    // Only form keys that contain "CategoryInstallment" are treated as
                    // per-category installment fields. Every other posted field is ignored here.
                    if (item.IndexOf("CategoryInstallment", StringComparison.Ordinal) == -1)
                        continue;

                    // For the key "CategoryInstallment[12]", "[" is at index 19, so startIndex is
                    // 20 and endIndex is 22. Substring(20, 2) then yields "12". If a matching key
                    // has no brackets, the length becomes -1 and Substring throws.
                    var startIndex = item.IndexOf("[", StringComparison.Ordinal) + 1;
                    var endIndex = item.IndexOf("]", StringComparison.Ordinal);
                    var categoryId = item.Substring(startIndex, endIndex - startIndex);
                    // Dictionary.Add throws if two keys carry the same category id. The
                    // StringValues for the key is converted to a string, which joins several
                    // posted values with commas.
                    list.Add(categoryId, collection[item]);
                }

                // The result is a JSON object from category id to the chosen value, for example
                // {"12":"3"}. CategoryOptionsAsync later sends this string to the page unchanged.
                settings.InstallmentOptions = JsonConvert.SerializeObject(list);
            }

            // For a specific store with the override flag off, the store-level value is deleted so
            // the shared value applies. Otherwise the value is saved at the current scope.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiKey, model.Apikey_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SecretKey, model.SecretKey_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Popup, model.Popup_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AdditionalFee, model.AdditionalFee_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AdditionalFeePercentage, model.AdditionalFeePercentage_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Installment, model.Installment_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ModeId, model.ModeId_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.InstallmentOptions, model.InstallmentOption_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Language, model.Language_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PaymentMethodDescription, model.PaymentMethodDescription_OverrideForStore, storeScope);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PaymentInfo, model.PaymentInfo_OverrideForStore, storeScope);
            // NopCommerceNumber is always passed override true, so it is written at the current
            // scope whatever the form says.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.NopCommerceNumber, true, storeScope);

            // The cache is cleared after all setting writes, so the next load reads the new
            // values.
            await _settingService.ClearCacheAsync();

            // Each posted locale stores its own PaymentInfo and PaymentMethodDescription against
            // that language id.
            foreach (var localized in model.Locales)
            {
                await _localizationService.SaveLocalizedSettingAsync(settings,
                    x => x.PaymentInfo, localized.LanguageId, localized.PaymentInfo);
                await _localizationService.SaveLocalizedSettingAsync(settings,
                    x => x.PaymentMethodDescription, localized.LanguageId, localized.PaymentMethodDescription);
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"), true);

            return await ConfigureAsync();
        }
        #endregion

        #region Payment Info

        /// <summary>
        /// PAayment Info STEP AND BUTTON CLICK
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> PaymentInfoAsync()
        {
            // The session holds the gateway's form-initialization result under
            // "CheckoutFormInitialize". Its Status is compared with the SUCCESS enum name as text.
            var checkoutFormInitialize = _httpContextAccessor.HttpContext.Session.Get<CheckoutFormInitialize>("CheckoutFormInitialize");

            if (checkoutFormInitialize.Status == $"{Status.SUCCESS}")
            {
                var orderSession = _httpContextAccessor.HttpContext.Session.Get<Order>("Order");
                // The local payment row is stored with the token here so that the gateway's later
                // post to CallbackConfirmAsync can find it.
                await AddIyzicoPaymentAsync(orderSession, checkoutFormInitialize.Token);
                // The view gets the form content returned by the gateway and the Popup setting,
                // which together decide how the hosted form is shown.
                var model = new PaymentInfoModel
                {
                    Popup = _paymentIyzicoSettings.Popup,
                    PaymentInfo = checkoutFormInitialize.CheckoutFormContent
                };
                return View("~/Plugins/Payments.PaymentIyzico/Views/Payment.cshtml", model);
            }
            else
            {
                // On failure the message is shown (empty when the gateway sent none), the code and
                // message are logged, and CancelOrder cancels the session order.
                _notificationService.ErrorNotification(checkoutFormInitialize.ErrorMessage ?? "", true);
                await _logger.InformationAsync(checkoutFormInitialize.ErrorCode + " " + checkoutFormInitialize.ErrorMessage,
                    null,await _workContext.GetCurrentCustomerAsync());
                return RedirectToAction("CancelOrder");
            }

       
        }
        #endregion

        #region Get Payment Result (callback URL)

        /// <summary>
        /// Payment Callback
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> CallbackConfirmAsync(IFormCollection form)
        {
            // The callback refuses to run unless the plugin loads as a PaymentProcessor, is active
            // and is installed. The short-circuit on || checks for null before PluginDescriptor is
            // touched.
            var processor = await _paymentPluginManager.LoadPluginBySystemNameAsync(PaymentIyzicoDefaults.SystemName) as PaymentProcessor;
            if (processor is null ||
                !await _paymentPluginManager.IsPluginActiveAsync(PaymentIyzicoDefaults.SystemName) || !processor.PluginDescriptor.Installed)
            {
                throw new NopException("Payments.IyzicoMerchant  module cannot be loaded");
            }

            // The gateway posts back the token issued at initialization. If no local payment row
            // carries that token, the callback goes straight to CancelOrder.
            StringValues token = form["token"];
            var model = new PaymentInfoModel();

            var iyzicoPayment = _iyzicoPaymentRepository.Table
                .Where(i => i.Token == token.ToString()).FirstOrDefault();

            if (iyzicoPayment is null) return RedirectToAction("CancelOrder");

            // ConversationId reuses the order GUID held in BasketId. The locale follows the SEO
            // code of the working language.
            var request = new RetrieveCheckoutFormRequest
            {
                ConversationId = iyzicoPayment.BasketId,
                Locale = PaymentIyzicoHelper.GetLocale((await _workContext.GetWorkingLanguageAsync()).UniqueSeoCode),
                Token = token
            };

            // This makes a blocking call to the gateway, using API credentials from the injected
            // settings rather than the current store scope.
            var checkoutForm = CheckoutForm.Retrieve(request, PaymentIyzicoHelper.GetApiContext(_paymentIyzicoSettings));

            // Status reports whether the retrieval call succeeded, and PaymentStatus is checked
            // separately for the payment itself. Both failures end in the same localized message
            // and CancelOrder.
            if (checkoutForm.Status == $"{Status.SUCCESS}")
            {
                if (checkoutForm.PaymentStatus == "SUCCESS")
                {
                    // The placeholders written by AddIyzicoPaymentAsync are replaced with the
                    // gateway's values. The amounts arrive as strings and are parsed with
                    // DecimalParse.
                    iyzicoPayment.PaymentId = checkoutForm.PaymentId;
                    iyzicoPayment.Installment = checkoutForm.Installment;
                    iyzicoPayment.Price = PaymentIyzicoHelper.DecimalParse(checkoutForm.Price);
                    iyzicoPayment.PaidPrice = PaymentIyzicoHelper.DecimalParse(checkoutForm.PaidPrice);
                    iyzicoPayment.Token = checkoutForm.Token;
                    await _iyzicoPaymentRepository.UpdateAsync(iyzicoPayment);

                    foreach (var paymentItem in checkoutForm.PaymentItems)
                    {

                        // Each gateway item is matched to a local row by product id and payment
                        // id. ItemId must be numeric or Convert.ToInt32 throws. If a product
                        // appears twice, the first row found is updated, and items with no
                        // matching row are skipped.
                        var iyzicoPaymentItem = _iyzicoPaymentItemRepository.Table
                            .Where(pi => pi.ProductId == Convert.ToInt32(paymentItem.ItemId) && pi.IyzicoPaymentId == iyzicoPayment.Id).FirstOrDefault();

                        if (iyzicoPaymentItem is not null)
                        {
                            iyzicoPaymentItem.PaymentTransactionId = paymentItem.PaymentTransactionId;
                            iyzicoPaymentItem.Price = PaymentIyzicoHelper.DecimalParse(paymentItem.Price);
                            iyzicoPaymentItem.PaidPrice = PaymentIyzicoHelper.DecimalParse(paymentItem.PaidPrice);
                            await _iyzicoPaymentItemRepository.UpdateAsync(iyzicoPaymentItem);
                        }
                    }

                    // The order is found by turning BasketId back into the order GUID saved at
                    // insert time.
                    var order = await _orderService.GetOrderByGuidAsync(new Guid(iyzicoPayment.BasketId));
                    order.AuthorizationTransactionCode = checkoutForm.AuthCode;
                    order.AuthorizationTransactionId = checkoutForm.PaymentId;
                    order.AuthorizationTransactionResult = checkoutForm.Token;
                    // The order's totals are overwritten with the amounts the gateway reports, so
                    // the stored order shows what was actually charged.
                    order.OrderTotal = PaymentIyzicoHelper.DecimalParse(checkoutForm.PaidPrice);
                    order.OrderSubtotalInclTax = PaymentIyzicoHelper.DecimalParse(checkoutForm.Price);
                    // Marking the payment Paid is what OrderConfirmAsync checks before it sends
                    // the shopper to the completed page.
                    order.PaymentStatus = PaymentStatus.Paid;
                    order.OrderStatus = OrderStatus.Pending;
                    order.PaidDateUtc = DateTime.UtcNow;
                    await _orderService.UpdateOrderAsync(order);

                    // The note is hidden from the customer and starts with the fraud status and
                    // installment count, labeled in Turkish.
                    var orderNote = new OrderNote
                    {
                        DisplayToCustomer = false,
                        CreatedOnUtc = DateTime.UtcNow,
                        Note = $"Fraud:{checkoutForm.FraudStatus}--Taksit Sayısı:{checkoutForm.Installment}",
                        OrderId = order.Id
                    };

                    for (var i = 0; i < checkoutForm.PaymentItems.Count; i++)
                    {
                        var item = checkoutForm.PaymentItems[i];
                        // With two items the note gains "--ProductId_0:..." and then
                        // "--ProductId_1:...". The index is the item's position in the gateway's
                        // list, not a product id.
                        orderNote.Note += $"--ProductId_{i}:{item.ItemId} -- PaymentId:{item.PaymentTransactionId}";
                    }

                    await _orderService.InsertOrderNoteAsync(orderNote);

                    await _orderService.UpdateOrderAsync(order);

                    // Both the customer and the store owner are notified in the current working
                    // language.
                    await _workflowMessageService.SendOrderPaidCustomerNotificationAsync(order, (await _workContext.GetWorkingLanguageAsync()).Id);
                    await _workflowMessageService.SendOrderPaidStoreOwnerNotificationAsync(order, (await _workContext.GetWorkingLanguageAsync()).Id);

                    return RedirectToAction("OrderConfirm");
                }

                // The resource key is built from the gateway's error code: a code of E1 looks up
                // "Plugins.Payments.PaymentIyzico.ErrorMessage.E1".
                model.Errors = await _localizationService.GetResourceAsync("Plugins.Payments.PaymentIyzico.ErrorMessage." + checkoutForm.ErrorCode);
                _notificationService.ErrorNotification(model.Errors,true);
                return RedirectToAction("CancelOrder");
            }

            model.Errors = await _localizationService.GetResourceAsync("Plugins.Payments.PaymentIyzico.ErrorMessage." + checkoutForm.ErrorCode);
            _notificationService.ErrorNotification(model.Errors, true);

            return RedirectToAction("CancelOrder");
        }

        #endregion
        #region Confirm Order

        /// <summary>
        /// Confirm Order
        /// </summary>
        public async Task<IActionResult> OrderConfirmAsync()
        {
            // The session order is only a key here. The order is reloaded from the store because
            // the callback has updated it since the copy was saved in the session.
            var orderSession = _httpContextAccessor.HttpContext.Session.Get<Order>("Order");
            if (orderSession is null)
                return RedirectToAction("CancelOrder");

            var order = await _orderService.GetOrderByIdAsync(orderSession.Id);

            // Only a paid order clears the session entry and goes to the completed page. Any other
            // status is sent through CancelOrder.
            if (order.PaymentStatus == PaymentStatus.Paid)
            {
                _httpContextAccessor.HttpContext.Session.Set<Order>("Order", null);
                return RedirectToRoute("CheckoutCompleted", new {orderId = order.Id});
            }
            else
            {
                return RedirectToAction("CancelOrder");
            }
        }
        #endregion
        #region Cancel Order
        
        /// <summary>
        /// Cancel Order
        /// </summary>
        public async Task<IActionResult> CancelOrderAsync()
        {
            // With no session order there is nothing to cancel, and the shopper returns to the
            // one-page or multi-step checkout, depending on OrderSettings.
            var orderSession = _httpContextAccessor.HttpContext.Session.Get<Order>("Order");
            if (orderSession is null)
                return _orderSettings.OnePageCheckoutEnabled ? RedirectToRoute("CheckoutOnePage") : RedirectToRoute("CheckoutConfirm");
            var order = await _orderService.GetOrderByIdAsync(orderSession.Id);
            // Discounts already recorded against this order are looked up so their coupon codes
            // can be given back to the customer.
            var discountHistory =
                await _discountService.GetAllDiscountUsageHistoryAsync(customerId: order.CustomerId, orderId: order.Id);

            if (discountHistory.Count > 0)
            {
                foreach (var history in discountHistory) 
                {
                    var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
                    var discount = await _discountService.GetDiscountByIdAsync(history.DiscountId);
                    // The coupon code is applied to the customer again, so the next checkout
                    // attempt can use it.
                    await _customerService.ApplyDiscountCouponCodeAsync(customer, discount.CouponCode);
                }
            }

            await _workflowMessageService.SendOrderCancelledCustomerNotificationAsync(order, (await _workContext.GetWorkingLanguageAsync()).Id);
            // Reordering puts the order's items back into the cart before the order is cancelled,
            // so the shopper can try paying again.
            await _orderProcessingService.ReOrderAsync(order);
            await _orderProcessingService.CancelOrderAsync(order, true);
            
            // After cancellation the statuses are set explicitly to Pending payment and Cancelled,
            // then saved.
            order.PaymentStatus = PaymentStatus.Pending;
            order.OrderStatus = OrderStatus.Cancelled;
            await _orderService.UpdateOrderAsync(order);

            // Only the form-initialization entry is cleared here; the "Order" session entry is
            // left in place.
            _httpContextAccessor.HttpContext.Session.Set<CheckoutFormInitialize>("CheckoutFormInitialize", null);

            return _orderSettings.OnePageCheckoutEnabled ? RedirectToRoute("CheckoutOnePage") : RedirectToRoute("CheckoutConfirm");
        }
        #endregion

        #region Get Category Option For Configure And Payment Page
        /// <summary>
        /// Konfigurasyon ve payment sayfasında yüklenen kategorilerin JSon data olarak döndürülmesini sağlayan method
        /// </summary>
        public async Task<JsonResult> CategoryOptionsAsync()
        {
            // Returns one JSON object for the category installment grid. It holds every category's
            // id and name, the saved per-category JSON for the active store scope, and the
            // installment choices without the category-based entry.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var categoryInstallment = new CategoryInstallmentOption();
            var categories = new List<CategoryOption>();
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
            // The raw JSON string saved by the POST action, for example {"12":"3"}, is passed
            // through unparsed.
            categoryInstallment.CategoryInstallment = (await _settingService.LoadSettingAsync<PaymentIyzicoSettings>(storeScope))
                .InstallmentOptions;
            categoryInstallment.InstallmentOptions = await InstallmentOptionsAsync();

            return Json(categoryInstallment);
        }

        #endregion

        #endregion
    }
}
