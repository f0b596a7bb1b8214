/*
 * Declares the hosted-checkout plugin's refund call and the builder of a gateway checkout-form
 * request from an order.
 */
using Iyzipay.Request;
using Nop.Core.Domain.Orders;
using Nop.Services.Payments;

namespace Nop.Plugin.Payments.PaymentIyzico.Services
{
    /// <summary>
    /// PaymentIyzico service
    /// </summary>
    public interface IPaymentIyzicoService
    {
        Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest);

        Task<CreateCheckoutFormInitializeRequest> CreateCheckoutFormInitializeRequest(Order order);
    }
}
