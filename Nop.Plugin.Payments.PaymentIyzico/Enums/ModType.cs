namespace Nop.Plugin.Payments.PaymentIyzico.Enums;

/// <summary>
/// Which gateway the keys belong to; stored in the settings as ModeId.
/// </summary>
public enum ModType
{
    Sandbox = 10,
    Live = 20
}
