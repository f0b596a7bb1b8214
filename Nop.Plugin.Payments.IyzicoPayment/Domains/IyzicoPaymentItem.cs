/*
 * Stores one product's price and paid price for a payment, tied to a payment record by
 * IyzicoPaymentPayId and to a transaction id, with a UTC creation time.
 */
using System;
using Nop.Core;

namespace Nop.Plugin.Payments.IyzicoPayment.Domains;

public class IyzicoPaymentItem : BaseEntity
{
    public int IyzicoPaymentPayId { get; set; }
    public string PaymentTransactionId { get; set; }
    public int ProductId { get; set; }
    public decimal? Price { get; set; }
    public decimal? PaidPrice { get; set; }
    public string Type { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
