/*
 * Entity row linking one product to a payment transaction, with list and paid prices, a type
 * string and UTC creation time.
 */
using System;
using Nop.Core;

namespace Nop.Plugin.Payments.PaymentIyzico.Domains;

public class PaymentIyzicoItem : BaseEntity
{
    public int IyzicoPaymentId { get; set; }

    public string PaymentTransactionId { get; set; }

    public int ProductId { get; set; }

    public decimal? Price { get; set; }

    public decimal? PaidPrice { get; set; }

    public string Type { get; set; }

    public DateTime CreatedOnUtc { get; set; }
}
