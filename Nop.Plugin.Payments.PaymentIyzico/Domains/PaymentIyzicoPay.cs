/*
 * Entity row for one payment: customer, basket, payment id, list and paid prices, installment
 * count, token and UTC creation time.
 */
using System;
using Nop.Core;

namespace Nop.Plugin.Payments.PaymentIyzico.Domains;

public class PaymentIyzicoPay : BaseEntity
{
    public int CustomerId { get; set; }
    public string BasketId { get; set; }
    public string PaymentId { get; set; }
    public decimal? Price { get; set; }
    public decimal? PaidPrice { get; set; }
    public int? Installment { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    /// <summary>
    /// PaymentIyzicoBuilder maps this as an unbounded nullable string, unlike the 50-character id
    /// columns.
    /// </summary>
    public string Token { get; set; }

}
