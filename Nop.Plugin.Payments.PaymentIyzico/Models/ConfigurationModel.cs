/*
 * Holds the Iyzico plugin's admin settings as a bindable model. Most settings sit beside a bool
 * flag named with _OverrideForStore, which marks whether that value applies to the scope given by
 * ActiveStoreScopeConfiguration. PaymentInfo and PaymentMethodDescription can also vary by
 * language through the Locales list of nested localized records. ModeId is the stored number, and
 * ModType offers the same value typed as an enum.
 */
using Nop.Plugin.Payments.PaymentIyzico.Enums;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Payments.PaymentIyzico.Models;

/// <summary>
/// Represents plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel, ILocalizedModel<ConfigurationModel.ConfigurationLocalizedModel>
{
    #region Properties

    /// <summary>
    /// Identifier of the store scope being edited, which gives meaning to all of the per-store
    /// override flags below.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.ApiKey")]
    public string? ApiKey { get; set; }
    public bool Apikey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.SecretKey")]
    public string? SecretKey { get; set; }
    public bool SecretKey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.Popup")]
    public bool Popup { get; set; }
    public bool Popup_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.AdditionalFee")]
    public decimal AdditionalFee { get; set; }
    public bool AdditionalFee_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.AdditionalFeePercentage")]
    public bool AdditionalFeePercentage { get; set; }
    public bool AdditionalFeePercentage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.Installment")]
    public int Installment { get; set; }
    public bool Installment_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.InstallmentOptions")]
    public string? InstallmentOptions { get; set; }
    public bool InstallmentOption_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.Language")]
    public int Language { get; set; }
    public bool Language_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.PaymentInfo")]
    public string? PaymentInfo { get; set; }
    public bool PaymentInfo_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.PaymentMethodDescription")]
    public string? PaymentMethodDescription { get; set; }
    public bool PaymentMethodDescription_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.ModeId")]
    public int ModeId { get; set; }
    public bool ModeId_OverrideForStore { get; set; }

    /// <summary>
    /// Unlike the other settings, this one has no per-store override flag.
    /// </summary>
    [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.NopCommerceNumber")]
    public string? NopCommerceNumber { get; set; }

    /// <summary>
    /// Not a separate field but a cast view over ModeId, so writing either updates both. For
    /// example, ModeId = 1 reads back as (ModType)1. An int with no matching enum member still
    /// casts without error.
    /// </summary>
    public ModType ModType { 
        get { return ((ModType)ModeId); } 
        set { ModeId = ((int)value); } 
    }

    public IList<ConfigurationLocalizedModel> Locales { get; set; }
    #endregion

    #region Ctor

    /// <summary>
    /// Starting with an empty list means Locales is never null on a new model, so callers can add
    /// entries right away.
    /// </summary>
    public ConfigurationModel() => Locales = new List<ConfigurationLocalizedModel>();

    #endregion

    #region Nested class
    /// <summary>
    /// One entry per language, matched by LanguageId, carrying that language's text for the two
    /// localizable fields.
    /// </summary>
    public record ConfigurationLocalizedModel : ILocalizedLocaleModel
    {
        #region Properties

        public int LanguageId { get; set; }

        [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.PaymentInfo")]
        public string? PaymentInfo { get; set; }

        [NopResourceDisplayName("Plugins.Payments.PaymentIyzico.Field.PaymentMethodDescription")]
        public string? PaymentMethodDescription { get; set; }

        #endregion
    }
    #endregion
}
