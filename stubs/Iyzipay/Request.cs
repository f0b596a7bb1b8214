// Stand-in for the Iyzipay client library: the requests the plug-ins send.
using System.Collections.Generic;
using Iyzipay.Model;

namespace Iyzipay.Request;

/// <summary>
/// The real library's requests also build the string that each call is signed with. These stubs
/// only carry values, which Gateway reads directly.
/// </summary>
public class BaseRequest
{
    public string Locale { get; set; }
    public string ConversationId { get; set; }
}

public class CreatePaymentRequest : BaseRequest
{
    public string Price { get; set; }
    public string PaidPrice { get; set; }
    public int? Installment { get; set; }
    public string BasketId { get; set; }
    public string PaymentChannel { get; set; }
    public string PaymentGroup { get; set; }
    public string Currency { get; set; }
    public string CallbackUrl { get; set; }
    public PaymentCard PaymentCard { get; set; }
    public Buyer Buyer { get; set; }
    public Address ShippingAddress { get; set; }
    public Address BillingAddress { get; set; }
    public List<BasketItem> BasketItems { get; set; }
}

public class CreateThreedsPaymentRequest : BaseRequest
{
    public string PaymentId { get; set; }
    public string ConversationData { get; set; }
}

public class RetrieveInstallmentInfoRequest : BaseRequest
{
    public string BinNumber { get; set; }
    public string Price { get; set; }
}

public class CreateRefundRequest : BaseRequest
{
    public string PaymentTransactionId { get; set; }
    public string Price { get; set; }
    public string Ip { get; set; }
    public string Currency { get; set; }
}

public class CreateCancelRequest : BaseRequest
{
    public string PaymentId { get; set; }
    public string Ip { get; set; }
}

public class CreateCheckoutFormInitializeRequest : BaseRequest
{
    public string Price { get; set; }
    public string PaidPrice { get; set; }
    public string BasketId { get; set; }
    public string PaymentGroup { get; set; }
    public string Currency { get; set; }
    public string CallbackUrl { get; set; }
    public List<int> EnabledInstallments { get; set; }
    public Buyer Buyer { get; set; }
    public Address ShippingAddress { get; set; }
    public Address BillingAddress { get; set; }
    public List<BasketItem> BasketItems { get; set; }
}

public class RetrieveCheckoutFormRequest : BaseRequest
{
    public string Token { get; set; }
}
