/*
 * Records one refund: the customer, the order, the transaction and payment ids, and the amount,
 * with a UTC creation time.
 */
using System;
using Nop.Core;

namespace Nop.Plugin.Payments.IyzicoPayment.Domains;

public class IyzicoPaymentRefund : BaseEntity
{
    public int CustomerId { get; set; }
    public int OrderId { get; set; }
    public string PaymentTransactionId { get; set; }
    public string PaymentId { get; set; }
    public decimal Amount { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
