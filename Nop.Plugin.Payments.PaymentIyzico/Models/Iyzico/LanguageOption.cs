/*
 * Integer value paired with its language option text.
 */
namespace Nop.Plugin.Payments.PaymentIyzico.Models.Iyzico;

public class LanguageOption
{
    public int Value { get; set; }
    public string Option { get; set; }
}
