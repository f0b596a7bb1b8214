/*
 * Entity row for one refund: customer, order, transaction and payment ids, refunded amount and UTC
 * creation time.
 */
using System;
using Nop.Core;

namespace Nop.Plugin.Payments.PaymentIyzico.Domains;

public class PaymentIyzicoRefund : BaseEntity
{
    public int CustomerId { get; set; }

    public int OrderId { get; set; }

    public string PaymentTransactionId { get; set; }

    public string PaymentId { get; set; }

    public decimal Amount { get; set; }

    public DateTime CreatedOnUtc { get; set; }
}
