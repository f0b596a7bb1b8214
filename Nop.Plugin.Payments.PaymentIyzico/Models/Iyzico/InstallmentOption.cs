/*
 * Integer value paired with its option text.
 */
namespace Nop.Plugin.Payments.PaymentIyzico.Models.Iyzico;

public class InstallmentOption
{
    public int Value { get; set; }
    public string Option { get; set; }
}
