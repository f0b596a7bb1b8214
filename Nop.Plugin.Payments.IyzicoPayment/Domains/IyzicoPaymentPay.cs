/*
 * Records one payment attempt: customer, basket, order number, amounts, installment count and the
 * raw bank request, response and error text. Status changes go through the Mark methods, which
 * write a nopCommerce PaymentStatus into StatusId. MarkAsCreated stamps the UTC creation time and
 * sets Pending. MarkAsPaid stores the paid date and sets Paid.
 */
using System;
using Nop.Core;
using Nop.Core.Domain.Payments;

namespace Nop.Plugin.Payments.IyzicoPayment.Domains;

public class IyzicoPaymentPay : BaseEntity
{
    public int CustomerId { get; set; }

    public string BasketId { get; set; }
    public string Email { get; set; }
    public Guid OrderNumber { get; set; }
    public string PaymentId { get; set; }
    public decimal? Price { get; set; }
    public decimal? PaidPrice { get; set; }
    public string PaymentInfo { get; set; }
    public string RefundRequest { get; set; }
    public string BankErrorMessage { get; set; }
    public int StatusId { get; set; }
    public string BankRequest { get; set; }
    public string BankResponse { get; set; }
    public DateTime? PaidDate { get; set; }
    public int NumberOfInstallment { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Private, so outside code changes the status only through the Mark methods. The enum's
    /// integer value is what gets stored in StatusId.
    /// </summary>
    private PaymentStatus Status { get => (PaymentStatus)StatusId; set => StatusId = (int)value; }

    public void MarkAsCreated()
    {
        CreatedOnUtc = DateTime.UtcNow;
        Status = PaymentStatus.Pending;
    }

    public void MarkAsPaid(DateTime paidDate)
    {
        PaidDate = paidDate;
        Status = PaymentStatus.Paid;
    }

    /// <summary>
    /// Keeps the bank's error text and raw response on the record, and sets the status to Pending.
    /// </summary>
    public void MarkAsFailed(string bankErrorMessage, string bankResponse)
    {
        Status = PaymentStatus.Pending;
        BankErrorMessage = bankErrorMessage;
        BankResponse = bankResponse;
    }
}
