using Iyzipay.Model;
using Iyzipay.Request;
using Microsoft.AspNetCore.Mvc;
using Nop.Data;
using Nop.Plugin.Payments.PaymentIyzico.Domains;
using Nop.Plugin.Payments.PaymentIyzico.Helpers;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Payments.PaymentIyzico.Controllers
{
    /// <summary>
    /// Admin status queries for a payment: the gateway's answer for a token, and the refunds recorded.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class PaymentOrderController : BasePluginController
    {
        private readonly IPermissionService _permissionService;
        private readonly PaymentIyzicoSettings _paymentIyzicoSettings;
        private readonly IRepository<PaymentIyzicoRefund> _iyzicoPaymentRefundRepository;

        public PaymentOrderController(IPermissionService permissionService, PaymentIyzicoSettings paymentIyzicoSettings,
            IRepository<PaymentIyzicoRefund> iyzicoPaymentRefundRepository)
        {
            _permissionService = permissionService;
            _paymentIyzicoSettings = paymentIyzicoSettings;
            _iyzicoPaymentRefundRepository = iyzicoPaymentRefundRepository;
        }

        /// <summary>
        /// Asks the gateway for the current state of a checkout form by its token. It needs the
        /// ManagePaymentMethods permission on top of admin access.
        /// </summary>
        public async Task<IActionResult> OrderQuery(string token)
        {
            // Without ManagePaymentMethods the admin gets the access-denied view instead of JSON.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
                return AccessDeniedView();

            // CheckoutForm.Retrieve is a blocking Iyzipay call. Its API context is built from the
            // plugin settings, so keys and mode come from configuration.
            var checkoutForm = CheckoutForm.Retrieve(new RetrieveCheckoutFormRequest { Token = token },
                PaymentIyzicoHelper.GetApiContext(_paymentIyzicoSettings));
            // Only these fields of the gateway reply go back to the caller as JSON.
            return Json(new
            {
                checkoutForm.Status,
                checkoutForm.ErrorMessage,
                checkoutForm.PaymentStatus,
                checkoutForm.PaymentId,
                checkoutForm.PaidPrice,
                checkoutForm.Installment
            });
        }

        public async Task<IActionResult> ReturnOrder(string paymentId)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
                return AccessDeniedView();

            // Returns every stored refund row with this PaymentId, as a JSON array that is empty
            // when none match.
            var refunds = await _iyzicoPaymentRefundRepository.Table.Where(r => r.PaymentId == paymentId).ToListAsync();
            return Json(refunds);
        }
    }
}
