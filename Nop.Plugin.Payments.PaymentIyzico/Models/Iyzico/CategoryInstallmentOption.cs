/*
 * Model pairing category and installment option lists with a CategoryInstallment string.
 */
using System.Collections.Generic;

namespace Nop.Plugin.Payments.PaymentIyzico.Models.Iyzico;

public class CategoryInstallmentOption
{
    public List<CategoryOption> CategoryOptions { get; set; }

    public List<InstallmentOption> InstallmentOptions { get; set; }

    public string CategoryInstallment { get; set; }
}
