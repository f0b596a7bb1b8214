namespace Nop.Plugin.Payments.PaymentIyzico.Enums;

/// <summary>
/// The installment plans the settings offer; Custom takes each category's own plan.
/// </summary>
public enum PaymentIyzicoInstallmentType
{
    MaxOption = 0,
    NonInstallment = 1,
    x2 = 2,
    x3 = 3,
    x6 = 6,
    x9 = 9,
    Custom = 13
}
