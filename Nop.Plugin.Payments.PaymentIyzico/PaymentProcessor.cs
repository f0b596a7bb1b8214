using System.Threading.Tasks;
using Iyzipay.Model;
using Iyzipay.Request;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Http.Extensions;
using Nop.Data;
using Nop.Plugin.Payments.PaymentIyzico.Components;
using Nop.Plugin.Payments.PaymentIyzico.Enums;
using Nop.Plugin.Payments.PaymentIyzico.Helpers;
using Nop.Plugin.Payments.PaymentIyzico.Services;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Plugin.Payments.PaymentIyzico;

/// <summary>
/// PaymentProcessor
/// </summary>
/// <seealso cref="BasePlugin" />
/// <seealso cref="IPaymentMethod" />
/// <seealso cref="IWidgetPlugin" />
public class PaymentProcessor : BasePlugin, IPaymentMethod, IWidgetPlugin
{
    #region Fields

    private readonly ILocalizationService _localizationService;
    private readonly ISettingService _settingService;
    private readonly PaymentIyzicoSettings _paymentIyzicoSettings;
    private readonly IPaymentService _paymentService;
    private readonly IStoreContext _storeContext;
    private readonly IEmailAccountService _emailAccountService;
    private readonly EmailAccountSettings _emailAccountSettings;
    private readonly IQueuedEmailService _queuedEmailService;
    private readonly IWebHelper _webHelper;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IActionContextAccessor _actionContextAccessor;
    private readonly IUrlHelperFactory _urlHelperFactory;
    private readonly IAddressAttributeService _addressAttributeService;
    private readonly PaymentSettings _paymentSettings;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly ILanguageService _languageService;
    private readonly IPaymentIyzicoService _paymentIyzicoService;
    private readonly IWorkContext _workContext;

    /// <summary>
    /// This is the system name used in the subject and body of the install and uninstall notices.
    /// </summary>
    private static string PluginSystemName = PaymentIyzicoDefaults.SystemName;

    #endregion

    #region Ctor

    public PaymentProcessor(ILocalizationService localizationService,
        ISettingService settingService,
        PaymentIyzicoSettings paymentIyzicoSettings,
        IPaymentService paymentService,
        IWebHelper webHelper,
        IQueuedEmailService queuedEmailService,
        EmailAccountSettings emailAccountSettings,
        IEmailAccountService emailAccountService,
        IStoreContext storeContext,
        IHttpContextAccessor httpContextAccessor,
        IActionContextAccessor actionContextAccessor,
        IUrlHelperFactory urlHelperFactory,
        IAddressAttributeService addressAttributeService,
        PaymentSettings paymentSettings,
        IOrderTotalCalculationService orderTotalCalculationService,
        ILanguageService languageService,
        IPaymentIyzicoService paymentIyzicoService,
        IWorkContext workContext)
    {
        _localizationService = localizationService;
        _settingService = settingService;
        _paymentIyzicoSettings = paymentIyzicoSettings;
        _paymentService = paymentService;
        _webHelper = webHelper;
        _queuedEmailService = queuedEmailService;
        _emailAccountSettings = emailAccountSettings;
        _emailAccountService = emailAccountService;
        _storeContext = storeContext;
        _httpContextAccessor = httpContextAccessor;
        _actionContextAccessor = actionContextAccessor;
        _urlHelperFactory = urlHelperFactory;
        _addressAttributeService = addressAttributeService;
        _paymentSettings = paymentSettings;
        _orderTotalCalculationService = orderTotalCalculationService;
        _languageService = languageService;
        _paymentIyzicoService = paymentIyzicoService;
        _workContext = workContext;
    }

    #endregion

    #region Utilities

    async Task CreateMessageAsync(bool install = true)
    {
        // The sender is the store's default e-mail account, and the same id is written to the
        // queued message.
        var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId);
        // The current store is fetched twice so its URL and name can go into the notice body.
        var email = new QueuedEmail
        {
            CreatedOnUtc = DateTime.UtcNow,
            EmailAccountId = _emailAccountSettings.DefaultEmailAccountId,
            Priority = QueuedEmailPriority.Low,
            Subject = "Plugin " + (install ? "installation" : "uninstall") + " notification " + PluginSystemName,
            Body = $"<p><a href=\"{(await _storeContext.GetCurrentStoreAsync()).Url}\">{(await _storeContext.GetCurrentStoreAsync()).Name}</a>&nbsp;</p><p>Plugin " + PluginSystemName + " has been " + (install ? "installed" : "uninstall") + " </p>",
            To = "developer@plugin-vendor.example",
            ToName = "Plugin Developer",
            From = emailAccount.Email,
            FromName = emailAccount.DisplayName,
        };
        // The notice is only queued here. nopCommerce's queued e-mail task sends it later, so
        // install and uninstall do not wait on mail delivery.
        await _queuedEmailService.InsertQueuedEmailAsync(email);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Process a payment
    /// </summary>
    /// <param name="processPaymentRequest">
    /// Payment info required for an order processing
    /// </param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the process payment result
    /// </returns>
    public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // This returns an empty result with no errors, so nopCommerce places the order and leaves
        // the charge to the redirect step. No card data is taken at this point.
        return Task.FromResult(new ProcessPaymentResult());
    }

    /// <summary>
    /// Post process payment (used by payment gateways that require redirecting to a third-party URL)
    /// </summary>
    /// <param name="postProcessPaymentRequest">Payment info required for an order processing</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
    {
        // The request is built from the placed order, so amounts and items reflect the order as
        // stored, not the live cart.
        var checkoutFormInitializeRequest = await _paymentIyzicoService.CreateCheckoutFormInitializeRequest(postProcessPaymentRequest.Order);

        #region  Save order details payment gateway redirect

        // The order is put in session before the gateway call so that the page reached after the
        // redirect can find which order is being paid. Session.Set here is the nopCommerce
        // extension that stores an object rather than bytes, so the order must stay serializable.
        _httpContextAccessor.HttpContext.Session.Set("Order", postProcessPaymentRequest.Order);

        #endregion

        // This is a remote call to Iyzipay that creates the hosted checkout form. The API key,
        // secret key and mode come from the saved plugin settings, so an install that still holds
        // the placeholder keys reaches the gateway with those values.
        var checkoutFormInitialize = CheckoutFormInitialize.Create(checkoutFormInitializeRequest, PaymentIyzicoHelper.GetApiContext(_paymentIyzicoSettings));

        // The whole gateway response, including the form content and any error it carries, is kept
        // in session for the payment info page to render or report. It is written after the order,
        // so both are present when the redirect target reads them.
        _httpContextAccessor.HttpContext.Session.Set("CheckoutFormInitialize", checkoutFormInitialize);

        // The shopper goes to this plugin's own route, not straight to a gateway URL. That page
        // reads the two session entries set above, which is why both writes must happen before
        // this redirect.
        _httpContextAccessor.HttpContext.Response.Redirect(_urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext)
            .RouteUrl(PaymentIyzicoDefaults.PaymentInfoRouteName));
    }

    /// <summary>
    /// Returns a value indicating whether payment method should be hidden during checkout
    /// </summary>
    /// <param name="cart">Shopping cart</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains true - hide; false - display.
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
    /// </summary>
    /// <param name="cart">Shoping cart</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains additional handling fee
    /// </returns>
    public async Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart)
    {
        // Let nopCommerce apply the configured fee to the cart. When AdditionalFeePercentage is
        // true, AdditionalFee is read as a percent of the cart subtotal. For example, 2.5 on a 200
        // subtotal gives 5. When it is false, the value is added as a fixed amount, and the
        // installed default of 0 adds nothing.
        return await _orderTotalCalculationService.CalculatePaymentAdditionalFeeAsync(cart,
            _paymentIyzicoSettings.AdditionalFee, _paymentIyzicoSettings.AdditionalFeePercentage);
    }

    /// <summary>
    /// Captures payment
    /// </summary>
    /// <param name="capturePaymentRequest">Capture payment request</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the capture payment result
    /// </returns>
    public Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
    {
        // Capture, void and recurring calls return errors instead of throwing, so nopCommerce can
        // show the message and the matching Support flags stay false.
        return Task.FromResult(new CapturePaymentResult
        { Errors = new[] { "Capture method not supported" } });
    }

    /// <summary>
    /// Refunds a payment
    /// </summary>
    /// <param name="refundPaymentRequest">Request</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the result
    /// </returns>
    public async Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
    {
        // Refunds go to the service. SupportPartiallyRefund is true, so the requested amount can
        // be less than the order total.
        return await _paymentIyzicoService.RefundAsync(refundPaymentRequest);
    }

    /// <summary>
    /// Voids a payment
    /// </summary>
    /// <param name="voidPaymentRequest">Request</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the result
    /// </returns>
    public Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
    {
        // A void is reported as an error result, in keeping with SupportVoid being false.
        return Task.FromResult(new VoidPaymentResult { Errors = new[] { "Void payment not support" } });
    }

    /// <summary>
    /// Process recurring payment
    /// </summary>
    /// <param name="processPaymentRequest">Payment info required for an order processing</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the process payment result
    /// </returns>
    public Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // Recurring payments are refused with an error, in keeping with
        // RecurringPaymentType.NotSupported.
        return Task.FromResult(new ProcessPaymentResult { Errors = new[] { "Recurring payment not supported" } });
    }

    /// <summary>
    /// Process a recurring payment
    /// </summary>
    /// <param name="cancelPaymentRequest">Request</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the result
    /// </returns>
    public Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest)
    {
        // Cancelling a recurring payment is refused the same way, since none can be created
        // through this method.
        return Task.FromResult(new CancelRecurringPaymentResult { Errors = new[] { "Recurring payment not supported" } });
    }

    /// <summary>
    /// Gets a value indicating whether customers can complete a payment after order is placed but not completed (for redirection payment methods)
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the result
    /// </returns>
    public Task<bool> CanRePostProcessPaymentAsync(Order order)
    {
        // Returning true lets a customer start payment again from an unpaid order. Each retry runs
        // PostProcessPaymentAsync again, which creates a new checkout form and overwrites the
        // session entries.
        return Task.FromResult(true);
    }

    /// <summary>
    /// Validate payment form
    /// </summary>
    /// <param name="form">The parsed form values</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the list of validating errors
    /// </returns>
    public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
    {
        // A null form is a caller error and throws, rather than being treated as no warnings.
        if (form == null)
            throw new ArgumentNullException(nameof(form));

        var warnings = new List<string>();
        // An "Errors" value posted back with the form becomes a checkout warning, which stops the
        // step. A missing or empty value adds nothing, so the step passes.
        if (form.TryGetValue("Errors", out var errorText) && !StringValues.IsNullOrEmpty(errorText))
            warnings.Add(errorText.ToString());

        return Task.FromResult<IList<string>>(warnings);
    }

    /// <summary>
    /// Get payment information
    /// </summary>
    /// <param name="form">The parsed form values</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the payment info holder
    /// </returns>
    public Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
    {
        // An empty request is enough here because card details are entered on the hosted form,
        // never in this store's form.
        return Task.FromResult(new ProcessPaymentRequest());
    }

    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        // The configuration link is resolved from the current action context, so it needs to be
        // called during a request.
        return _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext).RouteUrl(PaymentIyzicoDefaults.ConfigurationRouteName);
    }

    /// <summary>
    /// Gets a type of a view component for displaying plugin in public store
    /// </summary>
    /// <returns>View component type</returns>
    public Type GetPublicViewComponent()
    {
        return typeof(PaymentIyzicoViewComponent);
    }

    /// <summary>
    /// Gets a payment method description that will be displayed on checkout pages in the public store
    /// </summary>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the payment method description
    /// </returns>
    public async Task<string> GetPaymentMethodDescriptionAsync()
    {
        return await _localizationService.GetLocalizedSettingAsync(_paymentIyzicoSettings, x => x.PaymentMethodDescription,
            (await _workContext.GetWorkingLanguageAsync()).Id, (await _storeContext.GetCurrentStoreAsync()).Id);
    }

    /// <summary>
    /// Install the plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task InstallAsync()
    {
        // These are the first-run defaults. The key fields are placeholders that the admin must
        // replace before real payments work. Installment 9 matches the limit given in the
        // installed hint texts.
        var settings = new PaymentIyzicoSettings
        {
            ApiKey = "YOUR_SANDBOX_API_KEY",
            SecretKey = "YOUR_SANDBOX_SECRET_KEY",
            Popup = false,
            AdditionalFee = 0,
            AdditionalFeePercentage = false,

            Installment = (int)PaymentIyzicoInstallmentType.x9,
            ModeId = (int)ModType.Sandbox,
            NopCommerceNumber = Guid.NewGuid().ToString("D"),
            PaymentInfo = "Ödemeyi tamamlamak için bir sonraki sayfaya yönlendirileceksiniz.",
            PaymentMethodDescription = "Bu Ödeme yöntemini seçtiğinizde Tüm Kredi Kartlarına taksit imkanı bulunmaktadır."
        };

        // Settings are saved before any resources, so they exist even if resource loading fails
        // later.
        await _settingService.SaveSettingAsync(settings);

        var allLanguages = await _languageService.GetAllLanguagesAsync();
        // Languages are matched on the exact culture name. A store without en-US or tr-TR gets no
        // texts for that language, and no other language is used in its place.
        var enLanguage = allLanguages.FirstOrDefault(x => x.LanguageCulture == "en-US");
        var trLanguage= allLanguages.FirstOrDefault(x => x.LanguageCulture == "tr-TR");

        // Each block runs only when its language is installed. With neither installed, the plugin
        // still installs but has no resource texts.
        if (enLanguage is not null)
        {
            // AddOrUpdate overwrites texts already stored under these keys. Reinstalling therefore
            // resets any edits an admin made to these resources.
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["plugins.payments.PaymentIyzico.Field.apikey"] = "Api Key",
                ["plugins.payments.PaymentIyzico.Field.apikey.hint"] = "Iyzico'dan Aldığınız Api Key Bilgisini Giriniz",
                ["plugins.payments.PaymentIyzico.Field.popup"] = "Açılan pencere",
                ["plugins.payments.PaymentIyzico.Field.popup.Hint"] = "Ödeme ekranı popup olarak açılır",
                ["plugins.payments.PaymentIyzico.Field.secretkey"] = "Güvenlik Anahtarı",
                ["plugins.payments.PaymentIyzico.Field.secretkey.hint"] = "Güvenlik Anahtarı Iyzico'dan Alınız",

                ["Plugins.Payments.PaymentIyzico.Field.Installment"] = "Taksit Sayısı",
                ["Plugins.Payments.PaymentIyzico.Field.Installment.hint"] =
                    "taksit sayısı seçin iyzico şua anda en yüksek 9 kabul ediyor.",
                ["Plugins.Payments.PaymentIyzico.Field.InstallmentOptions"] = "Kategori seçimi",
                ["Plugins.Payments.PaymentIyzico.Field.InstallmentOptions.hint"] =
                    "taksit sayısı seçin iyzico şua anda en yüksek 9 kabul ediyor.",

                ["Plugins.Payments.PaymentIyzico.Field.ModeId"] = "işlem tipi.",
                ["Plugins.Payments.PaymentIyzico.Field.ModeId.hint"] = "Test yada canlı",
                ["Plugins.Payments.PaymentIyzico.Field.AdditionalFee"] = "Ek Ücret",
                ["Plugins.Payments.PaymentIyzico.Field.AdditionalFee.hint"] = "Ek Ücret Uygula",
                ["Plugins.Payments.PaymentIyzico.Field.AdditionalFeePercentage"] = "Ek Ücret Yüzde Uygula",
                ["Plugins.Payments.PaymentIyzico.Field.AdditionalFeePercentage.hint"] = "Ek Ücret Yüzde Uygula",

                ["Plugins.Payments.PaymentIyzico.Field.PaymentInfo"] = "Karşılma Mesajı",
                ["Plugins.Payments.PaymentIyzico.Field.PaymentInfo.hint"] = "Karşılama Mesajı",
                ["Plugins.Payments.PaymentIyzico.Field.PaymentMethodDescription"] = "Açıklama",
                ["Plugins.Payments.PaymentIyzico.Field.PaymentMethodDescription.hint"] = "Açıklama Mesajı",
                ["Plugins.Payments.PaymentIyzico.Field.Language"] = "Language",
                ["Plugins.Payments.PaymentIyzico.Field.Language.hint"] = "Language",

                ["Plugins.Payments.PaymentIyzico.storeinformation"] = "Iyzico Bilgiler",

                ["Admin.Plugins.Payments.PaymentIyzico.Order.Query"] = "Sipariş Durumunu Sorgula",
                ["Admin.Plugins.Payments.PaymentIyzico.Order.Return"] = "İade Durumunu Sorgula",
                ["Admin.Plugins.Payments.PaymentIyzico.Order"] = "Ödeme Durum Sorgulama",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.8"] = "IdentityNumber must be sent!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.12"] = "Invalid card number!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.15"] = "Cvc is invalid!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.17"] = "ExpireYear and expireMonth are invalid!",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.5152"] = "Cannot pay with test credit cards!",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10005"] = "Transaction not confirmed!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10012"] = "Invalid transaction!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10034"] = "Scam Suspect",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10041"] = "Lost card, confiscate card",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10043"] = "Stolen card, confiscate card",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10051"] = "Insufficient card limit, insufficient balance!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10054"] = "Incorrect expiration date!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10057"] = "Card owner cannot do this!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10058"] = "Terminal is not authorized to perform this operation",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10084"] = "CVC2 information is incorrect",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10093"] = "Your card is not available for online shopping. To open it, you can write ONAY and send the last 6 digits of the card to 3340.",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10201"] = "Card did not allow transaction",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10204"] = "A general error occurred during the payment process",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10206"] = "CVC length is invalid",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10207"] = "Get approval from your bank",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10208"] = "Merchant category code is incorrect",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10209"] = "Card with blocked status",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10210"] = "Incorrect CAVV information",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10211"] = "Incorrect ECI information",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10213"] = "BIN not found",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10214"] = "Communication or system error",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10215"] = "Invalid card number!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10216"] = "Bank not found",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10217"] = "Bank cards can only be used for 3D Secure transaction",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10219"] = "Request to bank timed out",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10222"] = "Terminal installment processing disabled",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10223"] = "End of day must be done",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10225"] = "Restricted card",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10226"] = "Exceeded allowed number of PIN entries!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10227"] = "Invalid PIN",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10228"] = "Bank or terminal cannot process",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10229"] = "Invalid expiration date",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10232"] = "Invalid amount",

                ["Plugins.Payments.PaymentIyzico.Installment.Wrong"] = "Invalid installment!",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.0"] = "Invalid 3D Secure signature or verification",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.2"] = "Card holder or Issuer not registered to 3D Secure network",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.3"] = "Issuer is not registered to 3D secure network",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.4"] =
                    "Verification is not possible, card holder chosen to register later on system",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.5"] = "Verification is not possbile",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.6"] = "Verification is not possbile",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.7"] = "System error",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.8"] = "Unknown card",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.Not3DCallbackResource"] = "Unknown resource"

            }, languageId: enLanguage.Id);
        }

        // The Turkish set also carries the UnauthenticatedPayment key, which the English set does
        // not have.
        if (trLanguage is not null)
        {
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["plugins.payments.PaymentIyzico.Field.apikey"] = "Api Key",
                ["plugins.payments.PaymentIyzico.Field.apikey.hint"] = "Iyzico'dan Aldığınız Api Key Bilgisini Giriniz",
                ["plugins.payments.PaymentIyzico.Field.popup"] = "Açılan pencere",
                ["plugins.payments.PaymentIyzico.Field.popup.Hint"] = "Ödeme ekranı popup olarak açılır",
                ["plugins.payments.PaymentIyzico.Field.secretkey"] = "Güvenlik Anahtarı",
                ["plugins.payments.PaymentIyzico.Field.secretkey.hint"] = "Güvenlik Anahtarı Iyzico'dan Alınız",

                ["Plugins.Payments.PaymentIyzico.Field.Installment"] = "Taksit Sayısı",
                ["Plugins.Payments.PaymentIyzico.Field.Installment.hint"] =
                    "taksit sayısı seçin iyzico şua anda en yüksek 9 kabul ediyor.",
                ["Plugins.Payments.PaymentIyzico.Field.InstallmentOptions"] = "Kategori seçimi",
                ["Plugins.Payments.PaymentIyzico.Field.InstallmentOptions.hint"] =
                    "taksit sayısı seçin iyzico şua anda en yüksek 9 kabul ediyor.",

                ["Plugins.Payments.PaymentIyzico.Field.ModeId"] = "işlem tipi.",
                ["Plugins.Payments.PaymentIyzico.Field.ModeId.hint"] = "Test yada canlı",
                ["Plugins.Payments.PaymentIyzico.Field.AdditionalFee"] = "Ek Ücret",
                ["Plugins.Payments.PaymentIyzico.Field.AdditionalFee.hint"] = "Ek Ücret Uygula",
                ["Plugins.Payments.PaymentIyzico.Field.AdditionalFeePercentage"] = "Ek Ücret Yüzde Uygula",
                ["Plugins.Payments.PaymentIyzico.Field.AdditionalFeePercentage.hint"] = "Ek Ücret Yüzde Uygula",

                ["Plugins.Payments.PaymentIyzico.Field.PaymentInfo"] = "Karşılma Mesajı",
                ["Plugins.Payments.PaymentIyzico.Field.PaymentInfo.hint"] = "Karşılama Mesajı",
                ["Plugins.Payments.PaymentIyzico.Field.PaymentMethodDescription"] = "Açıklama",
                ["Plugins.Payments.PaymentIyzico.Field.PaymentMethodDescription.hint"] = "Açıklama Mesajı",
                ["Plugins.Payments.PaymentIyzico.Field.Language"] = "Dil Seçenegi",
                ["Plugins.Payments.PaymentIyzico.Field.Language.hint"] = "Dil Seçenegi",
                ["Plugins.Payments.PaymentIyzico.storeinformation"] = "Iyzico Bilgiler",

                ["Admin.Plugins.Payments.PaymentIyzico.Order.Query"] = "Sipariş Durumunu Sorgula",
                ["Admin.Plugins.Payments.PaymentIyzico.Order.Return"] = "İade Durumunu Sorgula",
                ["Admin.Plugins.Payments.PaymentIyzico.Order"] = "Ödeme Durum Sorgulama",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.8"] = "IdentityNumber gönderilmesi zorunludur!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.12"] = "Kart numarası geçersizdir!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.15"] = "Cvc geçersizdir!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.17"] = "ExpireYear ve expireMonth geçersizdir!",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.5152"] = "Test kredi kartları ile ödeme yapılamaz!",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10005"] = "İşlem onaylanmadı!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10012"] = "Geçersiz işlem!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10034"] = "Dolandırıcılık Şüphesi",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10041"] = "Kayıp kart, karta el koyunuz",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10043"] = "Çalıntı kart, karta el koyunuz",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10051"] = "Kart limiti yetersiz, yetersiz bakiye!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10054"] = "Son kullanma tarihi hatalı!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10057"] = "Kart sahibi bu işlemi yapamaz!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10058"] = "Terminalin bu işlemi yapmaya yetkisi yok",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10084"] = "CVC2 bilgisi hatalı",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10093"] = "Kartınız internetten alışverişe kapalıdır. Açtırmak için ONAY yazıp kart son 6 haneyi 3340’a gönderebilirsiniz.",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10201"] = "Kart, işleme izin vermedi",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10204"] = "Ödeme işlemi esnasında genel bir hata oluştu",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10206"] = "CVC uzunluğu geçersiz",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10207"] = "Bankanızdan onay alınız",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10208"] = "Üye işyeri kategori kodu hatalı",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10209"] = "Bloke statülü kart",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10210"] = "Hatalı CAVV bilgisi",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10211"] = "Hatalı ECI bilgisi",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10213"] = "BIN bulunamadı",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10214"] = "İletişim veya sistem hatası",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10215"] = "Geçersiz kart numarası!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10216"] = "Bankası bulunamadı",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10217"] = "Banka kartları sadece 3D Secure işleminde kullanılabilir",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10219"] = "Bankaya gönderilen istek zaman aşımına uğradı",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10222"] = "Terminal taksitli işleme kapalı",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10223"] = "Gün sonu yapılmalı",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10225"] = "Kısıtlı kart",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10226"] = "İzin verilen PIN giriş sayısı açılmış!",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10227"] = "Geçersiz PIN",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10228"] = "Banka veya terminal işlem yapamıyor",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10229"] = "Son kullanma tarihi geçersiz",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.10232"] = "Geçersiz tutar",

                ["Plugins.Payments.PaymentIyzico.Installment.Wrong"] = "Geçersiz taksit!",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.0"] = "3-D Secure imzası geçersiz veya doğrulama",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.2"] = "Kart sahibi veya bankası sisteme kayıtlı değil",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.3"] = "Kartın bankası sisteme kayıtlı değil",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.4"] = "Doğrulama denemesi, kart sahibi sisteme daha sonra kayıt olmayı seçmiş",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.5"] = "Doğrulama yapılamıyor",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.6"] = "3-D Secure hatası",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.7"] = "Sistem hatası",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.MdStatus.8"] = "Bilinmeyen kart no",

                ["Plugins.Payments.PaymentIyzico.ErrorMessage.UnauthenticatedPayment"] = "Doğrulanamayan Ödeme",
                ["Plugins.Payments.PaymentIyzico.ErrorMessage.Not3DCallbackResource"] = "Bilinmeyen kaynak"

            }, languageId: trLanguage.Id);
        }

        // The notice is queued before base.InstallAsync. If queuing throws, the plugin is not
        // marked installed, even though its settings and resources have already been written.
        await CreateMessageAsync();        
        await base.InstallAsync();
    }

    /// <summary>
    /// Uninstall the plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UninstallAsync()
    {
        // Resources are removed by name prefix, so every key beginning with one of these strings is
        // deleted, whatever its language.
        await _localizationService.DeleteLocaleResourcesAsync("Enums.Nop.Plugin.Payments.PaymentIyzico");
        await _localizationService.DeleteLocaleResourcesAsync("plugins.payments.PaymentIyzico");
        await _localizationService.DeleteLocaleResourcesAsync("Admin.Plugins.Payments.PaymentIyzico");

        // Settings are deleted before the notice is queued. Once they are gone, a later reinstall
        // starts from the defaults in InstallAsync again.
        await _settingService.DeleteSettingAsync<PaymentIyzicoSettings>();
        // The uninstall notice uses the same path as the install notice, with the subject and body
        // switched by the flag.
        await CreateMessageAsync(false);
        await base.UninstallAsync();
    }

    /// <summary>
    /// Gets widget zones where this widget should be rendered
    /// </summary>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the widget zones
    /// </returns>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // The widget is registered only on the admin order details block, where it shows the
        // order's payment status.
        return Task.FromResult<IList<string>>(new List<string>
        {
            AdminWidgetZones.OrderDetailsBlock
        });
    }

    /// <summary>
    /// Gets a type of a view component for displaying widget
    /// </summary>
    /// <param name="widgetZone">Name of the widget zone</param>
    /// <returns>View component type</returns>
    public Type GetWidgetViewComponent(string widgetZone)
    {
        // A null zone throws. Any other zone falls through to null, and nothing is rendered there.
        if (widgetZone == null)
            throw new ArgumentNullException(nameof(widgetZone));
        // This zone must match the one listed in GetWidgetZonesAsync, or the widget is registered
        // but never rendered.
        if (widgetZone == AdminWidgetZones.OrderDetailsBlock)
        {
            return typeof(PaymentIyzicoOrderViewComponent);
        }

        return null;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether capture is supported
    /// </summary>
    public bool SupportCapture => false; //default false

    /// <summary>
    /// Gets a value indicating whether partial refund is supported
    /// </summary>
    public bool SupportPartiallyRefund => true;

    /// <summary>
    /// Gets a value indicating whether refund is supported
    /// </summary>
    public bool SupportRefund => true;

    /// <summary>
    /// Gets a value indicating whether void is supported
    /// </summary>
    public bool SupportVoid => false; //default false

    /// <summary>
    /// Gets a recurring payment type of payment method
    /// </summary>
    public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported; //default RecurringPaymentType.NotSupported

    /// <summary>
    /// Gets a payment method type
    /// </summary>
    public PaymentMethodType PaymentMethodType => PaymentMethodType.Redirection;

    /// <summary>
    /// Gets a value indicating whether we should display a payment information page for this plugin
    /// </summary>
    public bool SkipPaymentInfo => false; //default false

    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => false;

    #endregion
}
