/*
 * Builds the model for the hosted-checkout payment step. It takes the PaymentInfo setting
 * localized for the working language and current store, copies the Popup flag, and renders the
 * plugin's PaymentInfo view.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Payments.PaymentIyzico.Models;
using Nop.Services.Localization;

namespace Nop.Plugin.Payments.PaymentIyzico.Components;

/// <summary>
/// Payment info step: the configured text in the working language and the form's Errors field.
/// </summary>
[ViewComponent(Name = PaymentIyzicoDefaults.PAYMENT_INFO_VIEW_COMPONENT_NAME)]
public class PaymentIyzicoViewComponent : ViewComponent
{
    private readonly ILocalizationService _localizationService;
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly PaymentIyzicoSettings _paymentIyzicoSettings;

    public PaymentIyzicoViewComponent(ILocalizationService localizationService, IWorkContext workContext,
        IStoreContext storeContext, PaymentIyzicoSettings paymentIyzicoSettings)
    {
        _localizationService = localizationService;
        _workContext = workContext;
        _storeContext = storeContext;
        _paymentIyzicoSettings = paymentIyzicoSettings;
    }

    public async Task<IViewComponentResult> InvokeAsync()
    {
        // GetLocalizedSettingAsync takes the language and store ids, so a translated text set for
        // this store is used where one exists. The language and store are each awaited first to
        // get those ids.
        var model = new PaymentInfoModel
        {
            PaymentInfo = await _localizationService.GetLocalizedSettingAsync(_paymentIyzicoSettings, x => x.PaymentInfo,
                (await _workContext.GetWorkingLanguageAsync()).Id, (await _storeContext.GetCurrentStoreAsync()).Id),
            Popup = _paymentIyzicoSettings.Popup
        };
        return View("~/Plugins/Payments.PaymentIyzico/Views/PaymentInfo.cshtml", model);
    }
}
