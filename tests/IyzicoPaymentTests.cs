/*
 * Drives the Iyzico card-payment plug-in end to end through a Shop host: each test builds a fresh
 * Shop in a using block, adjusts settings, cart lines, products or stored rows through it, then
 * makes GET and POST calls and checks the returned URL and HTML together with rows listed back
 * from the store. Opening the payment step with ChooseAsync records an IyzicoPaymentPay row and
 * its item rows, which the card post and the bank answer later update and which refunds read. The
 * helpers build the card form, fetch the installment table as JSON the way the checkout script
 * does, and answer the 3-D Secure bank page by copying one of its forms. The last two tests call
 * the plug-in's process class and its helper extensions directly.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.IyzicoPayment;
using Nop.Plugin.Payments.IyzicoPayment.Domains;
using Nop.Plugin.Payments.IyzicoPayment.Helper;
using Nop.Services.Payments;
using Xunit;

namespace Nop.Tests;

/// <summary>Plug-in Payments.IyzicoPayment (card form on the checkout page), driven through the example host.</summary>
public class IyzicoPaymentTests
{
    private const string Visa = "4111111111111111";
    /// <summary>
    /// Its six-digit prefix gets force3D 1 in the installment table, and a payment with it goes to
    /// the bank page even after TradeWithout3DAsync.
    /// </summary>
    private const string Troy = "9792030000000000";
    private static readonly string SystemName = IyzicoPaymentDefault.SystemName;

    /// <summary>
    /// Builds the fields the checkout card form posts; the expiry year is two years after the
    /// current one, so the card is not expired whenever the test runs, and only the validation test
    /// overrides the cardholder name, with an empty one.
    /// </summary>
    private static Dictionary<string, string> Card(string number, string installment, string total, string name = "Ayse Yilmaz") => new()
    {
        ["cardName"] = name,
        ["cardNumber"] = number,
        ["cardMonth"] = "12",
        ["cardYear"] = $"{DateTime.Now.Year + 2}",
        ["cardCvv"] = "123",
        ["NumberOfInstallments"] = installment,
        ["Total"] = total
    };

    /// <summary>
    /// Returns the root of the JSON the installment endpoint gives for a card prefix; an empty
    /// prefix still yields a table, holding only the one-installment row.
    /// </summary>
    private static async Task<JsonElement> InstallmentsAsync(Shop shop, string bin)
    {
        var (_, json) = await shop.GetAsync($"/Plugins/PaymentInfo/GetInstallment?binNumber={bin}");
        return JsonDocument.Parse(json).RootElement;
    }

    /// <summary>
    /// Reads the installment count of each row in table order, for example 1, 2, 3, 6, 9, 12 for
    /// the default cart and prefix 411111.
    /// </summary>
    private static int[] Counts(JsonElement table) =>
        table.GetProperty("installmentItems").EnumerateArray().Select(i => i.GetProperty("installment").GetInt32()).ToArray();

    /// <summary>Opens the payment step, loads the installment table as the page's script does, and posts the card.</summary>
    private static async Task<(string Url, string Html)> PayAsync(Shop shop, string number = Visa, int installment = 1)
    {
        await shop.ChooseAsync(SystemName);
        // The table is looked up by the first six digits; a number shorter than six characters
        // makes the range throw.
        var table = await InstallmentsAsync(shop, number[..6]);
        // Total is the raw JSON text of totalAmount, 590 for the default cart, so the form posts
        // the amount the table was priced on.
        return await shop.PostAsync("/Checkout/PaymentInfo", Card(number, $"{installment}", table.GetProperty("totalAmount").GetRawText()));
    }

    /// <summary>
    /// Sets Secure3D to true and saves it; after this a payment with the Visa number completes at
    /// /checkout/completed without the bank page, while the Troy number still goes to
    /// /PaymentInfo/TreeDContent.
    /// </summary>
    private static async Task TradeWithout3DAsync(Shop shop)
    {
        var settings = await shop.SettingsAsync<IyzicoPaymentSettings>();
        settings.Secure3D = true;
        await shop.SaveAsync(settings);
    }

    /// <summary>Follows the 3-D Secure redirect and answers the bank page with the button of the given status.</summary>
    private static async Task<(string Url, string Html)> AnswerBankAsync(Shop shop, string bankPage, string status)
    {
        // Takes the first form whose markup holds a value attribute equal to status, such as
        // success or failure; First throws if the bank page has no such form.
        var form = Regex.Matches(bankPage, "<form[\\s\\S]*?</form>").First(f => f.Value.Contains($"value=\"{status}\"")).Value;
        // new Uri needs an absolute action URL; only its path and query are posted, so the answer
        // goes through Shop.PostAsync like the other relative paths.
        var action = Regex.Match(form, "action=\"([^\"]+)\"").Groups[1].Value;
        // Only a name attribute followed directly by a value attribute is collected, and a name
        // repeated within the form makes ToDictionary throw.
        var fields = Regex.Matches(form, "name=\"([^\"]+)\" value=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        return await shop.PostAsync(new Uri(action).PathAndQuery, fields);
    }

    /// <summary>
    /// Installing leaves the default settings, two resource rows for the API key label, no payment
    /// rows and a queued installation email; uninstalling removes the method from the admin and
    /// cart pages, deletes the plug-in's resources, clears its settings and queues a second email.
    /// </summary>
    [Fact]
    public async Task InstallAndUninstall()
    {
        using var shop = new Shop();
        var settings = await shop.SettingsAsync<IyzicoPaymentSettings>();
        Assert.Equal(("YOUR_SANDBOX_API_KEY", 10, true), (settings.ApiKey, settings.ModeId, settings.Installment));
        var resources = await shop.ListAsync<LocaleStringResource>();
        Assert.Equal(2, resources.Count(r => r.ResourceName == "plugins.payments.iyzicopayment.field.apikey"));
        Assert.Empty(await shop.ListAsync<IyzicoPaymentPay>());
        Assert.Contains(await shop.ListAsync<QueuedEmail>(), e => e.Subject == $"Plugin installation notification {SystemName}");

        // Uninstalling answers with a redirect to the admin order list, whose page carries the
        // uninstall message and no configure link.
        var (url, list) = await shop.UninstallAsync(SystemName);
        Assert.Equal("/Admin/Order/List", url);
        Assert.Contains("Iyzico card payment uninstalled", list);
        Assert.DoesNotContain("Configure Iyzico card payment", list);
        Assert.DoesNotContain($"value=\"{SystemName}\"", (await shop.GetAsync("/ShoppingCart/Cart")).Html);

        Assert.DoesNotContain(await shop.ListAsync<LocaleStringResource>(), r => r.ResourceName.StartsWith("plugins.payments.iyzicopayment"));
        Assert.Null((await shop.SettingsAsync<IyzicoPaymentSettings>()).ApiKey);
        Assert.Contains(await shop.ListAsync<QueuedEmail>(), e => e.Subject == $"Plugin uninstall notification {SystemName}");
    }

    /// <summary>
    /// Posting the configure form as the default customer saves each field; the
    /// CategoryInstallment[n] entries are stored in InstallmentOptions as a JSON object keyed by
    /// the bracketed number, so [1]=3 and [2]=6 become {"1":"3","2":"6"}.
    /// </summary>
    [Fact]
    public async Task ConfigurationIsShownAndSavedForAdministratorsOnly()
    {
        using var shop = new Shop();
        var (_, html) = await shop.SubmitAsync("/Plugins/PaymentInfo/Configure", new Dictionary<string, string>
        {
            ["ApiKey"] = "live-key", ["SecretKey"] = "live-secret", ["ModeId"] = "20", ["AdditionalFee"] = "5",
            ["Installment"] = "true", ["Secure3D"] = "true", ["Language"] = "1", ["CategoryBased"] = "13",
            ["CategoryInstallment[1]"] = "3", ["CategoryInstallment[2]"] = "6"
        });
        Assert.Contains("The plugin has been updated successfully.", html);
        Assert.Contains("value=\"live-key\"", html);
        // CategoryBased 13 is the option labelled CATEGORY BASED; the installment tests show that
        // another value such as 6 caps the installment count instead.
        Assert.Contains("<option selected=\"selected\" value=\"13\">CATEGORY BASED</option>", html);
        var settings = await shop.SettingsAsync<IyzicoPaymentSettings>();
        Assert.Equal(("live-secret", 20, 5m, true, 13), (settings.SecretKey, settings.ModeId, settings.AdditionalFee, settings.Secure3D, settings.CategoryBased));
        Assert.Equal("{\"1\":\"3\",\"2\":\"6\"}", settings.InstallmentOptions);

        // A new guest's id in the customer cookie replaces the default customer, and the same page
        // then redirects to the access-denied page.
        shop.UseCookie("Nop.customer", (await shop.AddGuestAsync()).Id);
        var (url, denied) = await shop.GetAsync("/Plugins/PaymentInfo/Configure");
        Assert.StartsWith("/Security/AccessDenied", url);
        Assert.Contains("Access denied", denied);
    }

    [Fact]
    public async Task InstallmentTableFollowsTheCardAndTheSettings()
    {
        using var shop = new Shop();
        var table = await InstallmentsAsync(shop, "411111");
        // 590 is the default cart total, the sum of the item prices 240 and 350 recorded when the
        // payment step opens.
        Assert.Equal(590m, table.GetProperty("totalAmount").GetDecimal());
        Assert.Equal("TL", table.GetProperty("currencyCode").GetString());
        Assert.Equal("VISA", table.GetProperty("cardAssociation").GetString());
        Assert.Equal(0, table.GetProperty("force3D").GetInt32());
        Assert.Equal("Installments are available for your card.", table.GetProperty("message").GetString());
        // The cash line, then the gateway's lines after its first (1 installment).
        Assert.Equal(new[] { 1, 2, 3, 6, 9, 12 }, Counts(table));
        // Every row carries its own total: the two-installment row is 2% above cash, 590 × 1.02 =
        // 601.80.
        Assert.Equal(590m * 1.02m, table.GetProperty("installmentItems")[1].GetProperty("totalAmountValue").GetDecimal());

        Assert.Equal(new[] { 1 }, Counts(await InstallmentsAsync(shop, "")));
        Assert.Equal(1, (await InstallmentsAsync(shop, Troy[..6])).GetProperty("force3D").GetInt32());

        var settings = await shop.SettingsAsync<IyzicoPaymentSettings>();
        // CategoryBased 6 limits the rows to counts up to 6, dropping 9 and 12.
        settings.CategoryBased = 6;
        await shop.SaveAsync(settings);
        Assert.Equal(new[] { 1, 2, 3, 6 }, Counts(await InstallmentsAsync(shop, "411111")));

        // With installments switched off only the cash row remains for this card.
        settings.Installment = false;
        await shop.SaveAsync(settings);
        Assert.Equal(new[] { 1 }, Counts(await InstallmentsAsync(shop, "411111")));
    }

    /// <summary>
    /// With CategoryBased 13 each entry in InstallmentOptions acts as a maximum count and the cart
    /// gets the smallest: entries 9 and 6 give rows up to 6, and an entry of 1 leaves only the cash
    /// row.
    /// </summary>
    [Fact]
    public async Task CategoryBasedInstallmentsTakeTheSmallestPlanOfTheCart()
    {
        using var shop = new Shop();
        var settings = await shop.SettingsAsync<IyzicoPaymentSettings>();
        settings.CategoryBased = 13;
        settings.InstallmentOptions = "{\"1\":\"9\",\"2\":\"6\"}";
        await shop.SaveAsync(settings);
        Assert.Equal(new[] { 1, 2, 3, 6 }, Counts(await InstallmentsAsync(shop, "411111")));

        settings.InstallmentOptions = "{\"1\":\"1\",\"2\":\"6\"}";
        await shop.SaveAsync(settings);
        Assert.Equal(new[] { 1 }, Counts(await InstallmentsAsync(shop, "411111")));
    }

    [Fact]
    public async Task CardFormStartsThePaymentAndValidatesTheCard()
    {
        using var shop = new Shop();
        // Opening the payment step renders the card fields and the installment container, and
        // records one payment row with PaidPrice 590 and StatusId 10 plus one PHYSICAL item row
        // per cart line.
        var (_, page) = await shop.ChooseAsync(SystemName);
        Assert.Contains("name=\"cardNumber\"", page);
        Assert.Contains("id=\"iyzico-installments\"", page);
        var payment = Assert.Single(await shop.ListAsync<IyzicoPaymentPay>());
        Assert.Equal((590m, 10), (payment.PaidPrice.GetValueOrDefault(), payment.StatusId));
        var items = await shop.ListAsync<IyzicoPaymentItem>();
        Assert.Equal(new[] { 240m, 350m }, items.Select(i => i.Price.GetValueOrDefault()));
        Assert.All(items, i => Assert.Equal("PHYSICAL", i.Type));

        // An empty name and a number that differs from the Visa one only in its last digit both
        // give warnings, and no order is placed.
        var (_, warnings) = await shop.PostAsync("/Checkout/PaymentInfo", Card("4111111111111112", "1", "590.00", name: ""));
        Assert.Contains("Enter cardholder name", warnings);
        Assert.Contains("Invalid card number!", warnings);
        Assert.Empty(await shop.ListAsync<Order>());

        await InstallmentsAsync(shop, "411111");
        // Although the posted Total is 590.00, choosing three installments records 613.60 on the
        // newest payment row, 4% above 590.
        await shop.PostAsync("/Checkout/PaymentInfo", Card(Visa, "3", "590.00"));
        payment = (await shop.ListAsync<IyzicoPaymentPay>()).Last();
        Assert.Equal((3, 613.60m), (payment.NumberOfInstallment, payment.PaidPrice.GetValueOrDefault()));
    }

    [Fact]
    public async Task DirectPaymentPaysTheOrder()
    {
        using var shop = new Shop();
        await TradeWithout3DAsync(shop);
        await shop.RemoveFromCategoriesAsync("Headphones");
        var (url, html) = await PayAsync(shop);
        Assert.StartsWith("/checkout/completed/", url);
        Assert.Contains("Paid", html);
        var order = Assert.Single(await shop.ListAsync<Order>());
        Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
        var payment = Assert.Single(await shop.ListAsync<IyzicoPaymentPay>());
        // The payment row moves from StatusId 10 to 30 and is tied to the order by its GUID, and
        // the order's authorization transaction id is the payment's PaymentId.
        Assert.Equal((30, order.OrderGuid), (payment.StatusId, payment.OrderNumber));
        Assert.Equal(order.AuthorizationTransactionId, payment.PaymentId);
        // Each item row gets a transaction id, which the partial refund test later matches.
        Assert.All(await shop.ListAsync<IyzicoPaymentItem>(), i => Assert.False(string.IsNullOrEmpty(i.PaymentTransactionId)));
    }

    [Fact]
    public async Task RefusedCardPlacesNoOrder()
    {
        using var shop = new Shop();
        await TradeWithout3DAsync(shop);
        // Raising the second cart line to 30 units leads to a refusal for insufficient card limit;
        // the shop stays at the payment step, places no order and keeps the bank's message on the
        // payment row.
        var line = (await shop.ListAsync<ShoppingCartItem>())[1];
        line.Quantity = 30;
        await shop.UpdateAsync(line);

        var (url, html) = await PayAsync(shop);
        Assert.Equal("/Checkout/PaymentInfo", url);
        Assert.Contains("Insufficient card limit", html);
        Assert.Empty(await shop.ListAsync<Order>());
        var payment = (await shop.ListAsync<IyzicoPaymentPay>())[0];
        Assert.Contains("Insufficient card limit", payment.BankErrorMessage);
        Assert.DoesNotContain(Visa, payment.PaymentInfo + payment.BankRequest);
    }

    [Fact]
    public async Task ThreeDSecurePaymentCompletesThroughTheBankPage()
    {
        using var shop = new Shop();
        await shop.RemoveFromCategoriesAsync("Headphones");
        // Without TradeWithout3DAsync the default settings send the Visa payment to the bank page
        // at /PaymentInfo/TreeDContent, and the payment row already exists without the card
        // number.
        var (url, bankPage) = await PayAsync(shop, installment: 3);
        Assert.Equal("/PaymentInfo/TreeDContent", url);
        var payment = Assert.Single(await shop.ListAsync<IyzicoPaymentPay>());
        Assert.DoesNotContain(Visa, payment.PaymentInfo + payment.BankRequest);
        var (completed, html) = await AnswerBankAsync(shop, bankPage, "success");
        Assert.StartsWith("/checkout/completed/", completed);
        Assert.Contains("Paid", html);

        var order = Assert.Single(await shop.ListAsync<Order>());
        // After the bank's success the order is Paid at the three-installment total of 613.60,
        // with AuthorizationTransactionResult "1" and an empty stored card number.
        Assert.Equal((PaymentStatus.Paid, 613.60m, "1"), (order.PaymentStatus, order.OrderTotal, order.AuthorizationTransactionResult));
        Assert.False(string.IsNullOrEmpty(order.AuthorizationTransactionCode));
        Assert.Equal(string.Empty, order.CardNumber);
        Assert.Contains(await shop.ListAsync<OrderNote>(), n => n.Note.StartsWith("Fraud:1--Taksit Sayısı:3"));
    }

    [Fact]
    public async Task CardForcedTo3DSecureGoesToTheBankEvenWhenTradingWithout3D()
    {
        using var shop = new Shop();
        await TradeWithout3DAsync(shop);
        var (url, _) = await PayAsync(shop, Troy);
        Assert.Equal("/PaymentInfo/TreeDContent", url);
        // The order already exists, still Pending, while the bank page waits for an answer.
        Assert.Equal(PaymentStatus.Pending, Assert.Single(await shop.ListAsync<Order>()).PaymentStatus);
    }

    [Fact]
    public async Task RejectedBankAnswerCancelsTheOrder()
    {
        using var shop = new Shop();
        var (_, bankPage) = await PayAsync(shop);
        // Showing the bank page already places the order and empties the cart.
        Assert.Empty(await shop.ListAsync<ShoppingCartItem>());
        var (_, html) = await AnswerBankAsync(shop, bankPage, "failure");

        Assert.Contains("<h1>Shopping cart</h1>", html);
        Assert.Contains("3d Doğrulaması Sonucu Bir Hata Oldu", html);
        // A failure answer returns to the cart with an error, marks the order Deleted rather than
        // removing it, restores both cart lines and puts the WELCOME10 coupon back on the
        // customer.
        Assert.True(Assert.Single(await shop.ListAsync<Order>()).Deleted);
        Assert.Equal(2, (await shop.ListAsync<ShoppingCartItem>()).Count);
        Assert.Equal("WELCOME10", (await shop.ListAsync<Customer>())[0].DiscountCouponCodes);
    }

    [Fact]
    public async Task RefusedConfirmationAfterTheBanksSuccessCancelsTheOrderOnce()
    {
        using var shop = new Shop();
        var (_, bankPage) = await PayAsync(shop);
        var settings = await shop.SettingsAsync<IyzicoPaymentSettings>();
        // Emptying the API key after the bank page is shown makes the shop's own confirmation fail
        // even though the bank answers success.
        settings.ApiKey = "";
        await shop.SaveAsync(settings);
        var (_, html) = await AnswerBankAsync(shop, bankPage, "success");

        // The combined error text appears exactly once, and no variant of it followed by 1 is
        // shown.
        Assert.Single(Regex.Matches(html, "3d Doğrulaması Sonucu Bir Hata Oldu Yeniden DeneyinizInvalid API key or secret key"));
        Assert.DoesNotContain("Yeniden Deneyiniz1", html);
        // The cart comes back with quantities 2 and 1, and the single order is marked Deleted.
        Assert.Equal(new[] { 2, 1 }, (await shop.ListAsync<ShoppingCartItem>()).Select(i => i.Quantity));
        Assert.True(Assert.Single(await shop.ListAsync<Order>()).Deleted);
    }

    /// <summary>
    /// Pays with the Visa number after TradeWithout3DAsync, so the order is Paid directly, and
    /// returns that one order.
    /// </summary>
    private static async Task<Order> PaidOrderAsync(Shop shop, int installment = 1)
    {
        await TradeWithout3DAsync(shop);
        await PayAsync(shop, installment: installment);
        return Assert.Single(await shop.ListAsync<Order>());
    }

    /// <summary>
    /// Formats the amount with the invariant culture so 251.80 is posted with a dot whatever the
    /// thread's culture; amount 0 with partial false is how the tests ask for a full refund.
    /// </summary>
    private static Task<(string Url, string Html)> RefundAsync(Shop shop, Order order, decimal amount, bool partial) =>
        shop.PostAsync($"/Admin/Order/Refund/{order.Id}", new Dictionary<string, string>
        {
            ["amount"] = amount.ToString(System.Globalization.CultureInfo.InvariantCulture), ["partial"] = partial ? "true" : "false"
        });

    [Fact]
    public async Task PartialRefundOfAnItemAmountRefundsThatItem()
    {
        using var shop = new Shop();
        var headphones = (await shop.ListAsync<Nop.Core.Domain.Catalog.Product>())[1];
        // Pricing the second product at 240 makes the refund amount match an item amount, and the
        // refund row carries the first item row's transaction id.
        headphones.Price = 240m;
        await shop.UpdateAsync(headphones);
        var order = await PaidOrderAsync(shop);
        var (_, html) = await RefundAsync(shop, order, 240m, true);
        Assert.Contains("PartiallyRefunded", html);
        var refund = Assert.Single(await shop.ListAsync<IyzicoPaymentRefund>());
        Assert.Equal((240m, (await shop.ListAsync<IyzicoPaymentItem>())[0].PaymentTransactionId), (refund.Amount, refund.PaymentTransactionId));

        (_, html) = await RefundAsync(shop, order, 100m, true);
        Assert.Contains("Nothing was refunded", html);
        Assert.Contains("<span id=\"payment-status\">PartiallyRefunded</span>", html);
        Assert.Single(await shop.ListAsync<IyzicoPaymentRefund>());
    }

    [Fact]
    public async Task FullRefundOnThePaymentDayCancelsThePayment()
    {
        using var shop = new Shop();
        var (_, bankPage) = await PayAsync(shop);
        await AnswerBankAsync(shop, bankPage, "success");
        var order = Assert.Single(await shop.ListAsync<Order>());
        // Refunding in full on the day of payment makes one refund row for the whole 590 against
        // the payment's transaction id rather than one per item.
        var (_, html) = await RefundAsync(shop, order, 0, false);
        Assert.Contains("Refunded", html);
        var refund = Assert.Single(await shop.ListAsync<IyzicoPaymentRefund>());
        Assert.Equal((590m, order.AuthorizationTransactionId), (refund.Amount, refund.PaymentTransactionId));
    }

    [Fact]
    public async Task FullRefundOnALaterDayRefundsEveryItemUpToThePaidPrice()
    {
        using var shop = new Shop();
        var order = await PaidOrderAsync(shop, installment: 3);
        var payment = Assert.Single(await shop.ListAsync<IyzicoPaymentPay>());
        // Moving PaidDate two days back makes the full refund go item by item.
        payment.PaidDate = DateTime.UtcNow.AddDays(-2);
        await shop.UpdateAsync(payment);

        var (_, html) = await RefundAsync(shop, order, 0, false);
        Assert.Contains("<span id=\"payment-status\">Refunded</span>", html);
        var refunds = await shop.ListAsync<IyzicoPaymentRefund>();
        // Each item is refunded at its price plus 11.80, half of the 23.60 by which the
        // three-installment price of 613.60 exceeds 590: 240 + 11.80 = 251.80 and 350 + 11.80 =
        // 361.80.
        Assert.Equal(new[] { 251.80m, 361.80m }, refunds.Select(r => r.Amount));
        Assert.Equal(payment.PaidPrice, refunds.Sum(r => r.Amount));
    }

    [Fact]
    public async Task ErrorReturnShowsTheMessageAtCheckout()
    {
        using var shop = new Shop();
        // An error message given as the last path segment is shown on the cart page; without one
        // the plug-in's default error text appears.
        var (_, html) = await shop.GetAsync("/Plugins/PaymentInfo/ProcessPaymentCart/Card%20was%20declined");
        Assert.Contains("<h1>Shopping cart</h1>", html);
        Assert.Contains("Card was declined", html);
        (_, html) = await shop.GetAsync("/Plugins/PaymentInfo/ProcessPaymentCart");
        Assert.Contains("Bir Hata Oluştu Yeniden Deneyin", html);
    }

    [Fact]
    public async Task MethodFacts()
    {
        using var shop = new Shop();
        var settings = await shop.SettingsAsync<IyzicoPaymentSettings>();
        // A flat fee of 10 is shown as 10.00; with AdditionalFeePercentage the same 10 is read as
        // a percentage of the 590 cart, giving 59.00.
        settings.AdditionalFee = 10;
        await shop.SaveAsync(settings);
        var (_, cart) = await shop.GetAsync("/ShoppingCart/Cart");
        Assert.Contains("Payment by Credit Card", cart);
        Assert.Contains("Fee: 10.00", cart);
        settings.AdditionalFeePercentage = true;
        await shop.SaveAsync(settings);
        (_, cart) = await shop.GetAsync("/ShoppingCart/Cart");
        Assert.Contains("Fee: 59.00", cart);

        // The admin order list links to the plug-in's configure page.
        var (_, admin) = await shop.GetAsync("/Admin/Order/List");
        Assert.Contains("href=\"/Plugins/PaymentInfo/Configure\"", admin);
        // Capture, void and recurring payments each return exactly one error, called on the
        // process class resolved from the Shop's services.
        var errors = await shop.WithAsync(async provider =>
        {
            var method = provider.GetRequiredService<IyzicoPaymentProcess>();
            return new[]
            {
                (await method.CaptureAsync(new CapturePaymentRequest())).Errors.Single(),
                (await method.VoidAsync(new VoidPaymentRequest())).Errors.Single(),
                (await method.ProcessRecurringPaymentAsync(new ProcessPaymentRequest())).Errors.Single()
            };
        });
        Assert.Equal(new[] { "Capture method not supported", "Void payment not support", "Recurring payment not supported" }, errors);
    }

    [Fact]
    public void HelpersCurrencyLocaleAndNumberRules()
    {
        // Currency codes are upper-cased, JPY maps to TRY and an empty code stays empty; locales
        // keep en, while de and null both map to tr.
        Assert.Equal(("EUR", "TRY", ""), ("eur".GetIyzicoCurrency(), "JPY".GetIyzicoCurrency(), "".GetIyzicoCurrency()));
        Assert.Equal(("en", "tr", "tr"), ("EN".GetLocale(), "de".GetLocale(), ((string)null).GetLocale()));
        // Numbers are written with a dot and two decimals, a month is padded to two digits, and
        // ToDecimal reads a comma as a thousands separator.
        Assert.Equal((12.5m, "12.50", "03"), ("12.50".DecimalParse(), Helpers.ToString(12.5m), Helpers.EncodeExpireMonth(3)));
        Assert.Equal(1234.5m, Helpers.ToDecimal("1,234.50"));
    }
}
