using System.Collections.Generic;
using Nop.Plugin.Payments.IyzicoPayment.Helper;

namespace Nop.Plugin.Payments.IyzicoPayment.Models;

/// <summary>
/// The installment table for the cart and the card's BIN; kept in session "InstallmentViewModel".
/// </summary>
public class InstallmentViewModel
{
    public decimal TotalAmount { get; set; }

    public string CurrencyCode { get; set; }

    public string Message { get; set; }

    public string CardType { get; set; }

    public string CardAssociation { get; set; }

    public string CardFamily { get; set; }

    /// <summary>
    /// 1 when the card may only be charged with 3-D Secure.
    /// </summary>
    public int Force3D { get; set; }

    public List<InstallmentItem> InstallmentItems { get; set; } = new();

    /// <summary>
    /// Adds the single payment line: one installment of the whole amount.
    /// </summary>
    public void AddCashRate(decimal totalAmount, string text)
    {
        InstallmentItems.Add(new InstallmentItem
        {
            Text = text,
            Installment = 1,
            Amount = Helpers.ToString(totalAmount) + CurrencyCode,
            AmountValue = totalAmount,
            TotalAmount = Helpers.ToString(totalAmount) + CurrencyCode,
            TotalAmountValue = totalAmount
        });
    }

    public class InstallmentItem
    {
        public string Text { get; set; }

        public int Installment { get; set; }

        public string Amount { get; set; }

        public decimal AmountValue { get; set; }

        public string TotalAmount { get; set; }

        public decimal TotalAmountValue { get; set; }
    }
}
