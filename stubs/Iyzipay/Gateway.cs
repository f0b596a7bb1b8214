// Stand-in for the Iyzipay payment gateway: it keeps its payments in process memory for the
// program's life and computes every answer from the request it is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using Iyzipay.Model;
using Iyzipay.Request;

namespace Iyzipay;

/// <summary>
/// The real Iyzipay client signs each request with the API and secret keys and posts it over HTTP
/// to the service at Options.BaseUrl. This stub never reads BaseUrl, makes no network call, and
/// builds every answer from its own static state.
/// </summary>
internal static class Gateway
{
    private const decimal InstallmentRate = 0.02m;
    private const decimal CardLimit = 10000.00m;

    private sealed class StoredItem
    {
        public string ItemId, TransactionId;
        public decimal Price, PaidPrice, Refunded;
    }

    private sealed class StoredPayment
    {
        public string PaymentId, ConversationId, BasketId, Currency, AuthCode;
        public decimal Price, PaidPrice, Refunded;
        public int Installment;
        public bool Cancelled;
        public List<StoredItem> Items = new();
    }

    private static readonly object Sync = new();
    private static readonly Dictionary<string, StoredPayment> Payments = new();
    private static readonly Dictionary<string, (CreatePaymentRequest Request, string ConversationData)> PendingThreeds = new();
    private static readonly Dictionary<string, (CreateCheckoutFormInitializeRequest Request, StoredPayment Payment)> Forms = new();
    private static long _lastId = 20000000;

    private static string NewId() => Interlocked.Increment(ref _lastId).ToString(CultureInfo.InvariantCulture);

    private static string Format(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

    private static bool TryAmount(string text, out decimal value) =>
        decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value) && value > 0;

    private static T Failure<T>(string code, string message, BaseRequest request = null) where T : IyzipayResource, new() =>
        new() { Status = $"{Model.Status.FAILURE}", ErrorCode = code, ErrorMessage = message, ConversationId = request?.ConversationId, Locale = request?.Locale };

    private static T Success<T>(BaseRequest request) where T : IyzipayResource, new() =>
        new() { Status = $"{Model.Status.SUCCESS}", ConversationId = request?.ConversationId, Locale = request?.Locale };

    private static readonly (string Code, string Message)? None = null;

    /// <summary>
    /// Any pair of non-blank keys passes here, whereas the real service rejects keys it does not
    /// recognise.
    /// </summary>
    private static (string Code, string Message)? CheckOptions(Options options) =>
        string.IsNullOrWhiteSpace(options?.ApiKey) || string.IsNullOrWhiteSpace(options.SecretKey)
            ? ("1000", "Invalid API key or secret key")
            : null;

    private static bool LuhnValid(string number)
    {
        var sum = 0;
        for (var i = 0; i < number.Length; i++)
        {
            var digit = number[number.Length - 1 - i] - '0';
            if (i % 2 == 1 && (digit *= 2) > 9)
                digit -= 9;
            sum += digit;
        }
        return sum % 10 == 0;
    }

    /// <summary>
    /// The card rules here, the 10000.00 limit in CheckAmounts and all error codes in this class
    /// are this stub's own. The real client sends the card and amounts as they are and leaves every
    /// check to the remote service.
    /// </summary>
    private static (string Code, string Message)? CheckCard(PaymentCard card)
    {
        var number = card?.CardNumber ?? string.Empty;
        if (number.Length is < 15 or > 19 || !number.All(char.IsAsciiDigit) || !LuhnValid(number))
            return ("12", "Card number is invalid");

        var now = DateTime.UtcNow;
        if (!int.TryParse(card.ExpireMonth, out var month) || !int.TryParse(card.ExpireYear, out var year) || month is < 1 or > 12)
            return ("17", "Expire year and month are invalid");
        if (year < 100)
            year += 2000;
        if (year < now.Year || (year == now.Year && month < now.Month))
            return ("17", "Expire year and month are invalid");

        var cvc = card.Cvc ?? string.Empty;
        if (cvc.Length is < 3 or > 4 || !cvc.All(char.IsAsciiDigit))
            return ("15", "Cvc is invalid");
        return null;
    }

    /// <summary>Checks the amounts of a payment: price is the basket's sum, the paid price fits the card limit.</summary>
    private static (string Code, string Message)? CheckAmounts(string priceText, string paidPriceText, List<BasketItem> items, bool checkLimit)
    {
        if (!TryAmount(priceText, out var price) || !TryAmount(paidPriceText, out var paidPrice))
            return ("11", "Price and paid price must be positive amounts");
        if (items is null || items.Count == 0)
            return ("11", "Basket items are required");
        decimal sum = 0;
        foreach (var item in items)
        {
            if (!TryAmount(item.Price, out var itemPrice))
                return ("11", $"Basket item {item.Id} has no valid price");
            sum += itemPrice;
        }
        if (sum != price)
            return ("11", $"Price {Format(price)} is not equal to the sum of the basket items {Format(sum)}");
        if (checkLimit && paidPrice > CardLimit)
            return ("10051", "Insufficient card limit, insufficient balance");
        return null;
    }

    /// <summary>Records a paid payment; each item gets its price plus an equal share of the paid-price difference.</summary>
    private static StoredPayment Register(BaseRequest request, string basketId, string currency, string price, string paidPrice, int installment, List<BasketItem> items)
    {
        var payment = new StoredPayment
        {
            PaymentId = NewId(),
            ConversationId = request.ConversationId,
            BasketId = basketId,
            Currency = currency,
            AuthCode = Random.Shared.Next(100000, 999999).ToString(CultureInfo.InvariantCulture),
            Price = decimal.Parse(price, CultureInfo.InvariantCulture),
            PaidPrice = decimal.Parse(paidPrice, CultureInfo.InvariantCulture),
            Installment = installment
        };
        var share = Math.Round((payment.PaidPrice - payment.Price) / items.Count, 2);
        foreach (var item in items)
        {
            var itemPrice = decimal.Parse(item.Price, CultureInfo.InvariantCulture);
            payment.Items.Add(new StoredItem { ItemId = item.Id, TransactionId = NewId(), Price = itemPrice, PaidPrice = itemPrice + share });
        }
        payment.Items[^1].PaidPrice += payment.PaidPrice - payment.Items.Sum(i => i.PaidPrice);
        Payments[payment.PaymentId] = payment;
        return payment;
    }

    private static T Describe<T>(StoredPayment payment, BaseRequest request) where T : PaymentResource, new()
    {
        var result = Success<T>(request);
        result.PaymentId = payment.PaymentId;
        result.BasketId = payment.BasketId;
        result.Currency = payment.Currency;
        result.Price = Format(payment.Price);
        result.PaidPrice = Format(payment.PaidPrice);
        result.Installment = payment.Installment;
        result.AuthCode = payment.AuthCode;
        result.FraudStatus = 1;
        result.PaymentItems = payment.Items.Select(i => new PaymentItem
        {
            ItemId = i.ItemId,
            PaymentTransactionId = i.TransactionId,
            Price = Format(i.Price),
            PaidPrice = Format(i.PaidPrice)
        }).ToList();
        return result;
    }

    private static (string Code, string Message)? CheckPayment(CreatePaymentRequest request, Options options) =>
        CheckOptions(options) ?? CheckCard(request.PaymentCard) ?? CheckAmounts(request.Price, request.PaidPrice, request.BasketItems, true);

    public static Payment Pay(CreatePaymentRequest request, Options options)
    {
        if (CheckPayment(request, options) is { } error)
            return Failure<Payment>(error.Code, error.Message, request);
        lock (Sync)
            return Describe<Payment>(Register(request, request.BasketId, request.Currency, request.Price, request.PaidPrice, request.Installment ?? 1, request.BasketItems), request);
    }

    /// <summary>
    /// Instead of a bank's verification page, the HTML returned here is a local page with confirm
    /// and reject buttons that post straight to CallbackUrl.
    /// </summary>
    public static ThreedsInitialize InitializeThreeds(CreatePaymentRequest request, Options options)
    {
        var error = CheckPayment(request, options)
                    ?? (string.IsNullOrWhiteSpace(request.CallbackUrl) ? ("11", "Callback url is required") : None);
        if (error is { } failure)
            return Failure<ThreedsInitialize>(failure.Code, failure.Message, request);

        var paymentId = NewId();
        var conversationData = Guid.NewGuid().ToString("N");
        lock (Sync)
            PendingThreeds[paymentId] = (request, conversationData);

        string Answer(string status, string mdStatus, string label) =>
            $@"<form method=""post"" action=""{WebUtility.HtmlEncode(request.CallbackUrl)}"">
<input type=""hidden"" name=""status"" value=""{status}"" />
<input type=""hidden"" name=""paymentId"" value=""{paymentId}"" />
<input type=""hidden"" name=""conversationId"" value=""{WebUtility.HtmlEncode(request.ConversationId)}"" />
<input type=""hidden"" name=""conversationData"" value=""{conversationData}"" />
<input type=""hidden"" name=""mdStatus"" value=""{mdStatus}"" />
<button type=""submit"">{label}</button>
</form>";

        var result = Success<ThreedsInitialize>(request);
        result.HtmlContent = $@"<!DOCTYPE html>
<html><head><meta charset=""utf-8"" /><title>3-D Secure</title></head><body>
<h1>3-D Secure verification</h1>
<p>Amount: {WebUtility.HtmlEncode(request.PaidPrice)} {WebUtility.HtmlEncode(request.Currency)}</p>
{Answer("success", "1", "Confirm payment")}
{Answer("failure", "0", "Reject payment")}
</body></html>";
        return result;
    }

    public static ThreedsPayment CompleteThreeds(CreateThreedsPaymentRequest request, Options options)
    {
        if (CheckOptions(options) is { } error)
            return Failure<ThreedsPayment>(error.Code, error.Message, request);
        lock (Sync)
        {
            if (request.PaymentId is null || !PendingThreeds.Remove(request.PaymentId, out var pending))
                return Failure<ThreedsPayment>("5092", "No initialized 3-D Secure payment with this id", request);
            var initial = pending.Request;
            var payment = Register(request, initial.BasketId, initial.Currency, initial.Price, initial.PaidPrice, initial.Installment ?? 1, initial.BasketItems);
            return Describe<ThreedsPayment>(payment, request);
        }
    }

    /// <summary>
    /// The card association is taken from the first BIN digit alone, and the prices from
    /// InstallmentRate. The real service looks the BIN up in its own tables and applies the
    /// merchant's own rates.
    /// </summary>
    public static InstallmentInfo Installments(RetrieveInstallmentInfoRequest request, Options options)
    {
        if (CheckOptions(options) is { } error)
            return Failure<InstallmentInfo>(error.Code, error.Message, request);
        var bin = request.BinNumber ?? string.Empty;
        if (bin.Length < 6 || !bin.All(char.IsAsciiDigit))
            return Failure<InstallmentInfo>("5041", "Bin number must have at least 6 digits", request);
        if (!TryAmount(request.Price, out var price))
            return Failure<InstallmentInfo>("11", "Price must be a positive amount", request);

        var association = bin[0] switch
        {
            '4' => "VISA",
            '5' => "MASTER_CARD",
            '3' => "AMERICAN_EXPRESS",
            '9' => "TROY",
            _ => null
        };
        if (association is null)
            return Failure<InstallmentInfo>("10213", "BIN not found", request);

        var debit = association == "TROY";
        var detail = new InstallmentDetail
        {
            BinNumber = bin[..6],
            Price = Format(price),
            CardAssociation = association,
            CardType = debit ? "DEBIT_CARD" : "CREDIT_CARD",
            CardFamilyName = $"{association} {(debit ? "Debit" : "Credit")}",
            Force3Ds = debit ? 1 : 0
        };
        foreach (var count in debit ? new[] { 1 } : new[] { 1, 2, 3, 6, 9, 12 })
        {
            var total = Math.Round(price * (1 + InstallmentRate * (count - 1)), 2);
            detail.InstallmentPrices.Add(new InstallmentPrice
            {
                InstallmentNumber = count,
                TotalPrice = Format(total),
                Price = Format(Math.Round(total / count, 2))
            });
        }

        var result = Success<InstallmentInfo>(request);
        result.InstallmentDetails.Add(detail);
        return result;
    }

    public static Refund Refund(CreateRefundRequest request, Options options)
    {
        if (CheckOptions(options) is { } error)
            return Failure<Refund>(error.Code, error.Message, request);
        if (!TryAmount(request.Price, out var amount))
            return Failure<Refund>("10232", "Refund price must be a positive amount", request);
        lock (Sync)
        {
            var id = request.PaymentTransactionId ?? string.Empty;
            var item = Payments.Values.SelectMany(p => p.Items).FirstOrDefault(i => i.TransactionId == id);
            var payment = item is null
                ? Payments.GetValueOrDefault(id)
                : Payments.Values.First(p => p.Items.Contains(item));
            if (payment is null)
                return Failure<Refund>("5093", "No payment or transaction with this id", request);
            if (payment.Cancelled)
                return Failure<Refund>("5094", "The payment is cancelled", request);

            var left = payment.PaidPrice - payment.Refunded;
            if (item is not null)
                left = Math.Min(left, item.PaidPrice - item.Refunded);
            if (amount > left)
                return Failure<Refund>("10232", $"Refund {Format(amount)} exceeds what is left to refund {Format(left)}", request);

            payment.Refunded += amount;
            if (item is not null)
                item.Refunded += amount;

            var result = Success<Refund>(request);
            result.PaymentId = payment.PaymentId;
            result.PaymentTransactionId = item?.TransactionId ?? string.Empty;
            result.Price = Format(amount);
            result.Currency = payment.Currency;
            return result;
        }
    }

    public static Cancel Cancel(CreateCancelRequest request, Options options)
    {
        if (CheckOptions(options) is { } error)
            return Failure<Cancel>(error.Code, error.Message, request);
        lock (Sync)
        {
            if (request.PaymentId is null || !Payments.TryGetValue(request.PaymentId, out var payment) || payment.Cancelled)
                return Failure<Cancel>("5095", "No payment to cancel with this id", request);
            payment.Cancelled = true;
            var result = Success<Cancel>(request);
            result.PaymentId = payment.PaymentId;
            result.Price = Format(payment.PaidPrice);
            result.Currency = payment.Currency;
            return result;
        }
    }

    /// <summary>
    /// The content is a plain form that posts the token to CallbackUrl and asks for no card. The
    /// real service returns its own hosted checkout form.
    /// </summary>
    public static CheckoutFormInitialize InitializeCheckoutForm(CreateCheckoutFormInitializeRequest request, Options options)
    {
        var error = CheckOptions(options)
                    ?? CheckAmounts(request.Price, request.PaidPrice, request.BasketItems, false)
                    ?? (request.Buyer is null ? ("11", "Buyer is required") : None)
                    ?? (string.IsNullOrWhiteSpace(request.CallbackUrl) ? ("11", "Callback url is required") : None);
        if (error is { } failure)
            return Failure<CheckoutFormInitialize>(failure.Code, failure.Message, request);

        var token = Guid.NewGuid().ToString("N");
        lock (Sync)
            Forms[token] = (request, null);

        var result = Success<CheckoutFormInitialize>(request);
        result.Token = token;
        result.CheckoutFormContent = $@"<form method=""post"" action=""{WebUtility.HtmlEncode(request.CallbackUrl)}"">
<p>Amount to pay: {WebUtility.HtmlEncode(request.PaidPrice)} {WebUtility.HtmlEncode(request.Currency)}</p>
<input type=""hidden"" name=""token"" value=""{token}"" />
<button type=""submit"">Pay</button>
</form>";
        return result;
    }

    /// <summary>
    /// Any known token is reported as SUCCESS, even though no card was ever entered. The payment is
    /// registered on the first retrieval and returned again on later ones.
    /// </summary>
    public static CheckoutForm RetrieveCheckoutForm(RetrieveCheckoutFormRequest request, Options options)
    {
        if (CheckOptions(options) is { } error)
            return Failure<CheckoutForm>(error.Code, error.Message, request);
        lock (Sync)
        {
            if (request.Token is null || !Forms.TryGetValue(request.Token, out var form))
                return Failure<CheckoutForm>("5096", "No checkout form with this token", request);
            var initial = form.Request;
            var payment = form.Payment ?? Register(initial, initial.BasketId, initial.Currency, initial.Price, initial.PaidPrice,
                initial.EnabledInstallments is { Count: > 0 } enabled ? enabled.Min() : 1, initial.BasketItems);
            Forms[request.Token] = (initial, payment);

            var result = Describe<CheckoutForm>(payment, request);
            result.Token = request.Token;
            result.PaymentStatus = "SUCCESS";
            return result;
        }
    }
}
