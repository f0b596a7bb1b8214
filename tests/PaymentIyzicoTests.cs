/*
 * Exercises the Iyzico hosted-checkout payment plug-in end to end through the in-process shop
 * host. It covers install and uninstall, admin configuration, the payment-info step, the hosted
 * form, the callback, cancellation, refunds, the admin order widget and how installments are
 * calculated. Most tests drive the site over HTTP through Shop and then read the database back
 * with ListAsync or SettingsAsync to check what the requests stored. The private helpers build on
 * each other: CheckoutAsync selects the method and posts the payment step, and PayAsync runs
 * CheckoutAsync, scrapes the token and posts it to the callback. Each test creates its own Shop,
 * so each one starts on its own database file.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.PaymentIyzico;
using Nop.Plugin.Payments.PaymentIyzico.Components;
using Nop.Plugin.Payments.PaymentIyzico.Domains;
using Nop.Plugin.Payments.PaymentIyzico.Services;
using Nop.Services.Payments;
using Nop.Web.Framework.Infrastructure;
using Xunit;

namespace Nop.Tests;

/// <summary>Plug-in Payments.PaymentIyzico (hosted checkout form), driven through the example host.</summary>
public class PaymentIyzicoTests
{
    /// <summary>
    /// Used as the posted payment method value, in the uninstall URL and form, and in the
    /// notification subjects the tests look for.
    /// </summary>
    private static readonly string SystemName = PaymentIyzicoDefaults.SystemName;

    /// <summary>Chooses the method and confirms the payment step, which places the order and opens the hosted form.</summary>
    private static async Task<(string Url, string Html)> CheckoutAsync(Shop shop, string errors = "")
    {
        // Choosing the method comes first, so the payment-info post that follows is handled for
        // this plug-in.
        await shop.ChooseAsync(SystemName);
        // An empty Errors field lets the step pass and places the order; a non-empty one is shown
        // as a warning and no order is created.
        return await shop.PostAsync("/Checkout/PaymentInfo", new Dictionary<string, string> { ["Errors"] = errors });
    }

    /// <summary>Pays on the hosted form: its button posts the token to the plug-in's callback.</summary>
    private static async Task<(string Url, string Html)> PayAsync(Shop shop)
    {
        var (_, form) = await CheckoutAsync(shop);
        // The token comes from the hidden input of the hosted form; if the input is absent,
        // Groups[1].Value is an empty string and an empty token is posted.
        var token = Regex.Match(form, "name=\"token\" value=\"([^\"]+)\"").Groups[1].Value;
        // The response is the page that CallbackConfirm redirects to, since the client follows
        // redirects.
        return await shop.PostAsync("/PaymentIyzico/CallbackConfirm", new Dictionary<string, string> { ["token"] = token });
    }

    /// <summary>
    /// Only ApiKey is changed; the other stored settings are loaded and saved back as they were.
    /// </summary>
    private static async Task SetApiKeyAsync(Shop shop, string apiKey)
    {
        var settings = await shop.SettingsAsync<PaymentIyzicoSettings>();
        settings.ApiKey = apiKey;
        await shop.SaveAsync(settings);
    }

    /// <summary>
    /// The install side is checked on the fresh host first: installment 9 and mode 10 as defaults,
    /// a GUID-shaped NopCommerceNumber, the default payment text, exactly two resources for the API
    /// key label, empty payment and refund tables, and a queued install notice.
    /// </summary>
    [Fact]
    public async Task InstallAndUninstall()
    {
        using var shop = new Shop();
        var settings = await shop.SettingsAsync<PaymentIyzicoSettings>();
        Assert.Equal((9, 10), (settings.Installment, settings.ModeId));
        Assert.True(Guid.TryParse(settings.NopCommerceNumber, out _));
        Assert.StartsWith("Ödemeyi tamamlamak", settings.PaymentInfo);
        Assert.Equal(2, (await shop.ListAsync<LocaleStringResource>()).Count(r => r.ResourceName == "plugins.payments.paymentiyzico.field.apikey"));
        Assert.Empty(await shop.ListAsync<PaymentIyzicoPay>());
        Assert.Empty(await shop.ListAsync<PaymentIyzicoRefund>());
        Assert.Contains(await shop.ListAsync<QueuedEmail>(), e => e.Subject == $"Plugin installation notification {SystemName}");

        // The uninstall goes through the form on the admin list, so landing back on
        // /Admin/Order/List with its message confirms that the button posted.
        var (url, list) = await shop.UninstallAsync(SystemName);
        Assert.Equal("/Admin/Order/List", url);
        Assert.Contains("Iyzico hosted checkout uninstalled", list);
        Assert.DoesNotContain("Configure Iyzico hosted checkout", list);
        // Once uninstalled, the cart no longer offers the method as a radio value.
        Assert.DoesNotContain($"value=\"{SystemName}\"", (await shop.GetAsync("/ShoppingCart/Cart")).Html);

        Assert.DoesNotContain(await shop.ListAsync<LocaleStringResource>(), r => r.ResourceName.StartsWith("plugins.payments.paymentiyzico"));
        // A null NopCommerceNumber means that no stored value for it remains after uninstall.
        Assert.Null((await shop.SettingsAsync<PaymentIyzicoSettings>()).NopCommerceNumber);
        Assert.Contains(await shop.ListAsync<QueuedEmail>(), e => e.Subject == $"Plugin uninstall notification {SystemName}");

        // The new guest becomes the current customer through the cookie, and as a non-admin its
        // uninstall post has to end on the access-denied page.
        shop.UseCookie("Nop.customer", (await shop.AddGuestAsync()).Id);
        Assert.StartsWith("/Security/AccessDenied", (await shop.PostAsync($"/Admin/Plugin/Uninstall/{SystemName}", [])).Url);
    }

    [Fact]
    public async Task ConfigurationIsShownAndSavedForAdministratorsOnly()
    {
        using var shop = new Shop();
        var number = (await shop.SettingsAsync<PaymentIyzicoSettings>()).NopCommerceNumber;
        // SubmitAsync fetches the page first so that the anti-forgery token is sent, and
        // NopCommerceNumber is posted back unchanged so the saved value can be compared with the
        // original.
        var (_, html) = await shop.SubmitAsync("/Plugins/PaymentIyzico/Configure", new Dictionary<string, string>
        {
            ["ApiKey"] = "live-key", ["SecretKey"] = "live-secret", ["ModType"] = "20", ["Popup"] = "true", ["AdditionalFee"] = "2",
            ["Language"] = "2", ["Installment"] = "13", ["CategoryInstallment[1]"] = "3", ["CategoryInstallment[2]"] = "6",
            ["PaymentInfo"] = "Pay on the next page", ["NopCommerceNumber"] = number,
            ["Locales[0].LanguageId"] = "1", ["Locales[0].PaymentInfo"] = "Pay on the next page",
            ["Locales[1].LanguageId"] = "2", ["Locales[1].PaymentInfo"] = "Sonraki sayfada ödeyin"
        });
        Assert.Contains("The plugin has been updated successfully.", html);
        Assert.Contains("Sonraki sayfada ödeyin", html);
        // Installment 13 is rendered as the CATEGORY BASED choice, the mode whose per-category
        // limits go into InstallmentOptions.
        Assert.Contains("<option selected=\"selected\" value=\"13\">CATEGORY BASED</option>", html);
        var settings = await shop.SettingsAsync<PaymentIyzicoSettings>();
        Assert.Equal(("live-key", 20, true, 13, number), (settings.ApiKey, settings.ModeId, settings.Popup, settings.Installment, settings.NopCommerceNumber));
        Assert.Equal("Pay on the next page", settings.PaymentInfo);
        // The CategoryInstallment[id] fields are stored as a JSON object keyed by category id,
        // with the values kept as strings: [1]=3 and [2]=6 give {"1":"3","2":"6"}.
        Assert.Equal("{\"1\":\"3\",\"2\":\"6\"}", settings.InstallmentOptions);
        // The language 2 text is stored as a localized property, while the setting itself keeps
        // the posted default text.
        Assert.Contains(await shop.ListAsync<LocalizedProperty>(), p => p.LanguageId == 2 && p.LocaleValue == "Sonraki sayfada ödeyin");

        // A guest identity must be refused on the configure page.
        shop.UseCookie("Nop.customer", (await shop.AddGuestAsync()).Id);
        var (url, _) = await shop.GetAsync("/Plugins/PaymentIyzico/Configure");
        Assert.StartsWith("/Security/AccessDenied", url);
    }

    [Fact]
    public async Task PaymentStepShowsTheTextInTheWorkingLanguageAndStopsOnPostedErrors()
    {
        using var shop = new Shop();
        // The localized text is saved through the service inside a scope; WithAsync needs a
        // result, hence the return of 0.
        await shop.WithAsync(async provider =>
        {
            await provider.GetRequiredService<Services.Localization.ILocalizationService>().SaveLocalizedSettingAsync(
                provider.GetRequiredService<PaymentIyzicoSettings>(), x => x.PaymentInfo, 2, "Sonraki sayfada ödeyin");
            return 0;
        });
        // Selecting language 2 by cookie makes the payment page show the text that was saved
        // above.
        shop.UseCookie("Nop.language", 2);
        var (_, page) = await shop.ChooseAsync(SystemName);
        Assert.Contains("Sonraki sayfada ödeyin", page);
        // The page carries the Errors field that CheckoutAsync posts.
        Assert.Contains("name=\"Errors\"", page);

        // A non-empty Errors value keeps the customer on the step with the text shown as a
        // warning, and no order is created.
        var (_, html) = await CheckoutAsync(shop, "Kart reddedildi");
        Assert.Contains("<p class=\"warning\">Kart reddedildi</p>", html);
        Assert.Empty(await shop.ListAsync<Order>());
    }

    [Fact]
    public async Task HostedFormIsOpenedForThePlacedOrder()
    {
        using var shop = new Shop();
        // Headphones is taken out of its categories before checkout, and the amounts asserted
        // below still total 590.
        await shop.RemoveFromCategoriesAsync("Headphones");
        var (url, html) = await CheckoutAsync(shop);
        Assert.Equal("/PaymentIyzico/PaymentInfo", url);
        Assert.Contains("Amount to pay: 590.00 TRY", html);

        var order = Assert.Single(await shop.ListAsync<Order>());
        var payment = Assert.Single(await shop.ListAsync<PaymentIyzicoPay>());
        // The payment row is tied to the order by using the order GUID as its basket id, and its
        // paid price matches the 590.00 shown on the page.
        Assert.Equal((order.OrderGuid.ToString(), 590m), (payment.BasketId, payment.PaidPrice.GetValueOrDefault()));
        Assert.Contains($"value=\"{payment.Token}\"", html);
        // Item prices here are unit prices, 120 and 350; after payment the items carry the line
        // totals 240 and 350, so the first line has quantity 2 (2 × 120 + 350 = 590).
        Assert.Equal(new[] { 120m, 350m }, (await shop.ListAsync<PaymentIyzicoItem>()).Select(i => i.Price.GetValueOrDefault()));
    }

    [Fact]
    public async Task GatewayRefusalCancelsTheOrder()
    {
        using var shop = new Shop();
        // With an empty API key the gateway refuses to initialize: the order is cancelled, the
        // cart is shown with the gateway message, and no payment row is kept.
        await SetApiKeyAsync(shop, "");
        var (_, html) = await CheckoutAsync(shop);
        Assert.Contains("Invalid API key or secret key", html);
        Assert.Contains("<h1>Shopping cart</h1>", html);
        Assert.Contains(await shop.ListAsync<OrderNote>(), n => n.Note == "Order has been cancelled");
        Assert.Empty(await shop.ListAsync<PaymentIyzicoPay>());
    }

    [Fact]
    public async Task CallbackPaysTheOrder()
    {
        using var shop = new Shop();
        var (url, html) = await PayAsync(shop);
        // A successful callback redirects to the order-completed page.
        Assert.StartsWith("/checkout/completed/", url);
        Assert.Contains("Paid", html);

        var order = Assert.Single(await shop.ListAsync<Order>());
        var payment = Assert.Single(await shop.ListAsync<PaymentIyzicoPay>());
        // The order's AuthorizationTransactionId holds the gateway payment id, which the refund
        // and status-query tests compare against; the recorded installment count is 1.
        Assert.Equal((PaymentStatus.Paid, payment.PaymentId, 1), (order.PaymentStatus, order.AuthorizationTransactionId, payment.Installment.GetValueOrDefault()));
        Assert.All(await shop.ListAsync<PaymentIyzicoItem>(), i => Assert.False(string.IsNullOrEmpty(i.PaymentTransactionId)));
        // After payment each item holds its line total and its own transaction id.
        Assert.Equal(new[] { 240m, 350m }, (await shop.ListAsync<PaymentIyzicoItem>()).Select(i => i.PaidPrice.GetValueOrDefault()));
        // The order note is matched by the fraud and installment summary it starts with.
        Assert.Contains(await shop.ListAsync<OrderNote>(), n => n.Note.StartsWith("Fraud:1--Taksit Sayısı:1"));
        // Exactly two paid notifications are queued.
        Assert.Equal(2, (await shop.ListAsync<QueuedEmail>()).Count(e => e.Subject.EndsWith("has been paid")));
    }

    [Fact]
    public async Task UnknownTokenCancelsTheOrder()
    {
        using var shop = new Shop();
        await CheckoutAsync(shop);
        // A token with no matching payment leads to the cart page and a cancelled, unpaid order
        // rather than an error page.
        var (_, html) = await shop.PostAsync("/PaymentIyzico/CallbackConfirm", new Dictionary<string, string> { ["token"] = "unknown" });
        Assert.Contains("<h1>Shopping cart</h1>", html);
        Assert.NotEqual(PaymentStatus.Paid, Assert.Single(await shop.ListAsync<Order>()).PaymentStatus);
        Assert.Contains(await shop.ListAsync<OrderNote>(), n => n.Note == "Order has been cancelled");
    }

    [Fact]
    public async Task CancelPutsTheOrderBackIntoTheCart()
    {
        using var shop = new Shop();
        await CheckoutAsync(shop);
        // The coupon code is not on the customer while the order is open; cancelling is what puts
        // it back.
        Assert.Null((await shop.ListAsync<Customer>())[0].DiscountCouponCodes);

        // The cancel path is resolved from the plug-in's route name, so the test does not depend
        // on its literal URL.
        var cancel = await shop.WithAsync(provider => Task.FromResult(provider.GetRequiredService<LinkGenerator>()
            .GetPathByRouteValues(PaymentIyzicoDefaults.CancelOrderRouteName, null)));
        var (_, html) = await shop.GetAsync(cancel);
        Assert.Contains("<h1>Shopping cart</h1>", html);
        // Cancelling restores the cart lines with their quantities (2 and 1) and puts WELCOME10
        // back on the customer.
        Assert.Equal(new[] { 2, 1 }, (await shop.ListAsync<ShoppingCartItem>()).Select(i => i.Quantity));
        Assert.Equal("WELCOME10", (await shop.ListAsync<Customer>())[0].DiscountCouponCodes);
        Assert.Contains(await shop.ListAsync<QueuedEmail>(), e => e.Subject.EndsWith("has been cancelled"));
        Assert.Contains(await shop.ListAsync<OrderNote>(), n => n.Note == "Order has been cancelled");
    }

    [Fact]
    public async Task RefundIsRecordedOnceAndNeverAboveThePaidSum()
    {
        using var shop = new Shop();
        await PayAsync(shop);
        var order = Assert.Single(await shop.ListAsync<Order>());
        // Every call posts a partial refund through the admin Refund action for the paid order.
        Task<(string Url, string Html)> Refund(string amount) => shop.PostAsync($"/Admin/Order/Refund/{order.Id}",
            new Dictionary<string, string> { ["amount"] = amount, ["partial"] = "true" });

        // 1000 is above the 590 paid and is rejected with the amount echoed back; 0 is rejected as
        // invalid; neither attempt stores a refund row.
        var (_, html) = await Refund("1000");
        Assert.Contains("Invalid 'amount to refund':1000", html);
        (_, html) = await Refund("0");
        Assert.Contains("Invalid amount", html);
        Assert.Empty(await shop.ListAsync<PaymentIyzicoRefund>());
        (_, html) = await Refund("100");
        Assert.Contains("<span id=\"payment-status\">PartiallyRefunded</span>", html);
        var refund = Assert.Single(await shop.ListAsync<PaymentIyzicoRefund>());
        Assert.Equal((100m, "0", order.AuthorizationTransactionId), (refund.Amount, refund.PaymentTransactionId, refund.PaymentId));
        (_, html) = await Refund("50");
        Assert.Contains("Previously returned", html);
        Assert.Single(await shop.ListAsync<PaymentIyzicoRefund>());
    }

    [Fact]
    public async Task AdminOrderWidgetLinksToTheStatusQueries()
    {
        using var shop = new Shop();
        await PayAsync(shop);
        var order = Assert.Single(await shop.ListAsync<Order>());
        // A 90 refund gives the returns link a row to list.
        await shop.PostAsync($"/Admin/Order/Refund/{order.Id}", new Dictionary<string, string> { ["amount"] = "90", ["partial"] = "true" });

        var (_, page) = await shop.GetAsync($"/Admin/Order/Edit/{order.Id}");
        Assert.Contains("Ödeme Durum Sorgulama", page);
        // The widget's links are found by their element ids; one returns the gateway status of the
        // payment as JSON, the other the stored refunds as a JSON array.
        var query = Regex.Match(page, "id=\"payment-iyzico-order-query\" href=\"([^\"]+)\"").Groups[1].Value;
        var returns = Regex.Match(page, "id=\"payment-iyzico-order-return\" href=\"([^\"]+)\"").Groups[1].Value;

        var answer = JsonDocument.Parse((await shop.GetAsync(query)).Html).RootElement;
        Assert.Equal(("success", "SUCCESS", order.AuthorizationTransactionId), (answer.GetProperty("status").GetString(),
            answer.GetProperty("paymentStatus").GetString(), answer.GetProperty("paymentId").GetString()));
        var refunds = JsonDocument.Parse((await shop.GetAsync(returns)).Html).RootElement;
        // The one refund row listed carries the 90 refunded above.
        Assert.Equal(90m, Assert.Single(refunds.EnumerateArray()).GetProperty("amount").GetDecimal());

        // A guest identity must be refused on the status query as well.
        shop.UseCookie("Nop.customer", (await shop.AddGuestAsync()).Id);
        Assert.StartsWith("/Security/AccessDenied", (await shop.GetAsync(query)).Url);
    }

    [Fact]
    public async Task EnabledInstallmentsFollowTheSettingAndTheOrdersCategories()
    {
        using var shop = new Shop();
        await CheckoutAsync(shop);
        var order = Assert.Single(await shop.ListAsync<Order>());

        // Rewrites Installment and InstallmentOptions, then builds the initialize request for the
        // same order straight from the service; basket id, conversation id, price format and item
        // categories must stay the same whatever the installment setting.
        async Task<List<int>> EnabledAsync(int installment, string categoryMap = null)
        {
            var settings = await shop.SettingsAsync<PaymentIyzicoSettings>();
            settings.Installment = installment;
            settings.InstallmentOptions = categoryMap;
            await shop.SaveAsync(settings);
            var request = await shop.WithAsync(provider => provider.GetRequiredService<IPaymentIyzicoService>().CreateCheckoutFormInitializeRequest(order));
            Assert.Equal((order.OrderGuid.ToString(), order.OrderGuid.ToString(), "590.00"), (request.BasketId, request.ConversationId, request.PaidPrice));
            Assert.Equal(new[] { "Books", "Electronics" }, request.BasketItems.Select(i => i.Category1));
            return request.EnabledInstallments;
        }

        // Worked cases: 0 enables 1, 2, 3, 6, 9; 1 enables single payment only; 6 caps the list at
        // 6; 13 with the map 1→6 and 2→3 gives 1, 2, 3, the lower of the two limits; unparseable
        // JSON falls back to the full list.
        Assert.Equal(new[] { 1, 2, 3, 6, 9 }, await EnabledAsync(0));
        Assert.Equal(new[] { 1 }, await EnabledAsync(1));
        Assert.Equal(new[] { 1, 2, 3, 6 }, await EnabledAsync(6));
        Assert.Equal(new[] { 1, 2, 3 }, await EnabledAsync(13, "{\"1\":\"6\",\"2\":\"3\"}"));
        Assert.Equal(new[] { 1, 2, 3, 6, 9 }, await EnabledAsync(13, "not json"));
    }

    [Fact]
    public async Task MethodFacts()
    {
        using var shop = new Shop();
        var settings = await shop.SettingsAsync<PaymentIyzicoSettings>();
        // A fee of 4.5 must appear in the cart formatted as "Fee: 4.50".
        settings.AdditionalFee = 4.5m;
        await shop.SaveAsync(settings);
        await shop.WithAsync(async provider =>
        {
            var localization = provider.GetRequiredService<Services.Localization.ILocalizationService>();
            // Descriptions are stored for languages 1 and 2, and without a language cookie the
            // cart shows only the language 1 text.
            await localization.SaveLocalizedSettingAsync(settings, x => x.PaymentMethodDescription, 1, "Card via Iyzico");
            await localization.SaveLocalizedSettingAsync(settings, x => x.PaymentMethodDescription, 2, "Iyzico ile kart");
            return 0;
        });
        var (_, cart) = await shop.GetAsync("/ShoppingCart/Cart");
        Assert.Contains("Card via Iyzico", cart);
        Assert.DoesNotContain("Iyzico ile kart", cart);
        Assert.Contains("Fee: 4.50", cart);
        // The admin orders list carries the link to the plug-in's configure page.
        Assert.Contains("href=\"/Plugins/PaymentIyzico/Configure\"", (await shop.GetAsync("/Admin/Order/List")).Html);

        var facts = await shop.WithAsync(async provider =>
        {
            // PaymentProcessor is resolved directly to check that each unsupported operation
            // returns exactly one error, that the only widget zone is the order details block, and
            // which component renders there.
            var method = provider.GetRequiredService<PaymentProcessor>();
            return (Errors: new[]
                {
                    (await method.CaptureAsync(new CapturePaymentRequest())).Errors.Single(),
                    (await method.VoidAsync(new VoidPaymentRequest())).Errors.Single(),
                    (await method.CancelRecurringPaymentAsync(new CancelRecurringPaymentRequest())).Errors.Single()
                },
                Zones: await method.GetWidgetZonesAsync(),
                Widget: method.GetWidgetViewComponent(AdminWidgetZones.OrderDetailsBlock));
        });
        Assert.Equal(new[] { "Capture method not supported", "Void payment not support", "Recurring payment not supported" }, facts.Errors);
        Assert.Equal(new[] { AdminWidgetZones.OrderDetailsBlock }, facts.Zones);
        Assert.Equal(typeof(PaymentIyzicoOrderViewComponent), facts.Widget);
    }
}
