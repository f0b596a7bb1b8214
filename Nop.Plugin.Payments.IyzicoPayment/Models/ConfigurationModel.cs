/*
 * Binds the plugin's settings to the admin configuration form. Each setting has a display label
 * taken from a locale resource key, and a bool flag named with the _OverrideForStore suffix for
 * that field.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Payments.IyzicoPayment.Models;

/// <summary>
/// Represents plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// The label text comes from the locale resource named in the attribute, not from the property
    /// name.
    /// </summary>
    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.ApiKey")]
    public string ApiKey { get; set; }
    public bool Apikey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.SecretKey")]
    public string SecretKey { get; set; }
    public bool SecretKey_OverrideForStore { get; set; }

    /// <summary>
    /// Whether this is a fixed amount or a percent of the subtotal depends on
    /// AdditionalFeePercentage below.
    /// </summary>
    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.AdditionalFee")]
    public decimal AdditionalFee { get; set; }
    public bool AdditionalFee_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.AdditionalFeePercentage")]
    public bool AdditionalFeePercentage { get; set; }
    public bool AdditionalFeePercentage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.Installment")]
    public bool Installment { get; set; }
    public bool Installment_OverrideForStore { get; set; }

    /// <summary>
    /// Holds the same JSON text as IyzicoPaymentSettings.InstallmentOptions, per-category plans
    /// used when CategoryBased is 13.
    /// </summary>
    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.InstallmentOptions")]
    public string InstallmentOptions { get; set; }
    public bool InstallmentOption_OverrideForStore { get; set; }

    /// <summary>
    /// Uses the same numbers as the settings: 10 selects the sandbox.
    /// </summary>
    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.ModeId")]
    public int ModeId { get; set; }
    public bool ModeId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.Language")]
    public int Language { get; set; }
    public bool Language_OverrideForStore { get; set; }

    /// <summary>
    /// Takes the settings' plan codes: 0, 1, 2, 3, 6, 9 or 13.
    /// </summary>
    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.CategoryBased")]
    public int CategoryBased { get; set; }
    public bool CategoryBased_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.IyzicoPayment.Field.Secure3D")]
    public bool Secure3D { get; set; }
    public bool Secure3D_OverrideForStore { get; set; }
}
