// Stand-in for the Iyzipay client library: the model and value types the plug-ins use.
using System.Collections.Generic;

namespace Iyzipay.Model;

public sealed class Status
{
    private readonly string _value;
    private Status(string value) => _value = value;
    public static readonly Status SUCCESS = new("success");
    public static readonly Status FAILURE = new("failure");
    public override string ToString() => _value;
}

public sealed class Locale
{
    private readonly string _value;
    private Locale(string value) => _value = value;
    public static readonly Locale TR = new("tr");
    public static readonly Locale EN = new("en");
    public override string ToString() => _value;
}

public enum Currency { TRY, EUR, USD, GBP, IRR, NOK, RUB, CHF }

public enum PaymentChannel { MOBILE, WEB }

public enum PaymentGroup { PRODUCT, LISTING, SUBSCRIPTION }

public enum BasketItemType { PHYSICAL, VIRTUAL }

public class Address
{
    public string ContactName { get; set; }
    public string City { get; set; }
    public string Country { get; set; }
    public string Description { get; set; }
    public string ZipCode { get; set; }
}

public class Buyer
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string GsmNumber { get; set; }
    public string IdentityNumber { get; set; }
    public string Email { get; set; }
    public string LastLoginDate { get; set; }
    public string RegistrationDate { get; set; }
    public string RegistrationAddress { get; set; }
    public string Ip { get; set; }
    public string City { get; set; }
    public string Country { get; set; }
    public string ZipCode { get; set; }
}

public class BasketItem
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Category1 { get; set; }
    public string Price { get; set; }
    public string ItemType { get; set; }
}

public class PaymentCard
{
    public string CardHolderName { get; set; }
    public string CardNumber { get; set; }
    public string ExpireMonth { get; set; }
    public string ExpireYear { get; set; }
    public string Cvc { get; set; }
    public int? RegisterCard { get; set; }
}

public class PaymentItem
{
    public string ItemId { get; set; }
    public string PaymentTransactionId { get; set; }
    public string Price { get; set; }
    public string PaidPrice { get; set; }
}

public class InstallmentPrice
{
    public int? InstallmentNumber { get; set; }
    public string Price { get; set; }
    public string TotalPrice { get; set; }
}

public class InstallmentDetail
{
    public string BinNumber { get; set; }
    public string Price { get; set; }
    public string CardType { get; set; }
    public string CardAssociation { get; set; }
    public string CardFamilyName { get; set; }
    public int? Force3Ds { get; set; }
    public List<InstallmentPrice> InstallmentPrices { get; set; } = new();
}

/// <summary>Fields every gateway answer carries.</summary>
public class IyzipayResource
{
    public string Status { get; set; }
    public string ErrorCode { get; set; }
    public string ErrorMessage { get; set; }
    public string Locale { get; set; }
    public string ConversationId { get; set; }
}

/// <summary>A completed payment as the gateway reports it.</summary>
public class PaymentResource : IyzipayResource
{
    /// <summary>
    /// The real payment result carries more fields than these, such as commission amounts and card
    /// details.
    /// </summary>
    public string Price { get; set; }
    public string PaidPrice { get; set; }
    public int? Installment { get; set; }
    public string PaymentId { get; set; }
    public int? FraudStatus { get; set; }
    public string AuthCode { get; set; }
    public string Currency { get; set; }
    public string BasketId { get; set; }
    public List<PaymentItem> PaymentItems { get; set; } = new();
}

public class Payment : PaymentResource
{
    /// <summary>
    /// Every Create and Retrieve in this file passes the request to the in-process Gateway and
    /// returns its object. The real client instead serializes the request, signs it, posts it to
    /// Options.BaseUrl and parses the JSON reply.
    /// </summary>
    public static Payment Create(Request.CreatePaymentRequest request, Options options) => Gateway.Pay(request, options);
}

public class ThreedsInitialize : IyzipayResource
{
    public string HtmlContent { get; set; }

    public static ThreedsInitialize Create(Request.CreatePaymentRequest request, Options options) => Gateway.InitializeThreeds(request, options);
}

public class ThreedsPayment : PaymentResource
{
    public static ThreedsPayment Create(Request.CreateThreedsPaymentRequest request, Options options) => Gateway.CompleteThreeds(request, options);
}

public class InstallmentInfo : IyzipayResource
{
    public List<InstallmentDetail> InstallmentDetails { get; set; } = new();

    public static InstallmentInfo Retrieve(Request.RetrieveInstallmentInfoRequest request, Options options) => Gateway.Installments(request, options);
}

public class Refund : IyzipayResource
{
    public string PaymentId { get; set; }
    public string PaymentTransactionId { get; set; }
    public string Price { get; set; }
    public string Currency { get; set; }

    public static Refund Create(Request.CreateRefundRequest request, Options options) => Gateway.Refund(request, options);
}

public class Cancel : IyzipayResource
{
    public string PaymentId { get; set; }
    public string Price { get; set; }
    public string Currency { get; set; }

    public static Cancel Create(Request.CreateCancelRequest request, Options options) => Gateway.Cancel(request, options);
}

public class CheckoutFormInitialize : IyzipayResource
{
    public string Token { get; set; }
    public string CheckoutFormContent { get; set; }

    public static CheckoutFormInitialize Create(Request.CreateCheckoutFormInitializeRequest request, Options options) => Gateway.InitializeCheckoutForm(request, options);
}

public class CheckoutForm : PaymentResource
{
    public string Token { get; set; }
    public string PaymentStatus { get; set; }

    public static CheckoutForm Retrieve(Request.RetrieveCheckoutFormRequest request, Options options) => Gateway.RetrieveCheckoutForm(request, options);
}
