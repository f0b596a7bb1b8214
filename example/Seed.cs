/*
 * Fills the shop's database at start-up through the dependency-injection container. RunAsync opens
 * a scope and inserts each entity through its IRepository<T>. It then saves settings through
 * ISettingService and locale strings through ILocalizationService. The inserts run one after
 * another in dependency order, because later rows read the Id of earlier ones: addresses need the
 * country, the customer needs both addresses and the discount, product categories need products
 * and categories, and cart items need the customer, the products and the store.
 */
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Plugin.Payments.IyzicoPayment;
using Nop.Plugin.Payments.PaymentIyzico;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace Nop.Example;

/// <summary>The shop's starting data: one store, two languages and currencies, an administrator with a cart.</summary>
public static class Seed
{
    public static async Task RunAsync(IServiceProvider services)
    {
        // Every service resolved below comes from this scope and is disposed with it when RunAsync
        // returns.
        using var scope = services.CreateScope();
        var provider = scope.ServiceProvider;
        // Resolves the repository for T on each call, inserts the entity, and hands back the same
        // instance so the caller can read its Id for later foreign keys.
        async Task<T> Add<T>(T entity) where T : Nop.Core.BaseEntity
        {
            await provider.GetRequiredService<IRepository<T>>().InsertAsync(entity);
            return entity;
        }

        var store = await Add(new Store { Name = "Example shop", Url = "http://127.0.0.1:5000/" });
        var english = await Add(new Language { Name = "English", LanguageCulture = "en-US", UniqueSeoCode = "en" });
        var turkish = await Add(new Language { Name = "Türkçe", LanguageCulture = "tr-TR", UniqueSeoCode = "tr" });
        // Rates are relative to the lira, which has rate 1. At 0.03, the novel's 120.00 comes to
        // 3.60 in dollars.
        await Add(new Currency { Name = "Turkish lira", CurrencyCode = "TRY", Rate = 1, Published = true });
        await Add(new Currency { Name = "US dollar", CurrencyCode = "USD", Rate = 0.03m, Published = true });
        var turkey = await Add(new Country { Name = "Türkiye", TwoLetterIsoCode = "TR" });

        // Builds a new Address on each call, so billing and shipping become two separate rows that
        // differ only in Address1. It reads turkey.Id, so it must run after the country is
        // inserted.
        Address NewAddress(string street) => new()
        {
            FirstName = "Ayşe", LastName = "Yılmaz", Email = "ayse@example.com", PhoneNumber = "+905350000000",
            CountryId = turkey.Id, City = "İstanbul", Address1 = street, ZipPostalCode = "34000"
        };
        var billing = await Add(NewAddress("Billing street 1"));
        var shipping = await Add(NewAddress("Shipping street 2"));
        // The customer below carries this discount's coupon code, so the discount has to exist
        // first.
        var discount = await Add(new Discount { Name = "Welcome discount", CouponCode = "WELCOME10" });
        // The customer is an administrator, created a year ago and logged in now, and points at
        // the two addresses inserted above.
        var customer = await Add(new Customer
        {
            CustomerGuid = Guid.NewGuid(), Email = "ayse@example.com", FirstName = "Ayşe", LastName = "Yılmaz",
            Phone = "+905350000000", IsAdmin = true, LastIpAddress = "127.0.0.1", CreatedOnUtc = DateTime.UtcNow.AddYears(-1),
            LastLoginDateUtc = DateTime.UtcNow, BillingAddressId = billing.Id, ShippingAddressId = shipping.Id,
            DiscountCouponCodes = discount.CouponCode
        });

        var books = await Add(new Category { Name = "Books" });
        var electronics = await Add(new Category { Name = "Electronics" });
        var novel = await Add(new Product { Name = "Novel", Price = 120.00m, IsShipEnabled = true });
        var headphones = await Add(new Product { Name = "Headphones", Price = 350.00m, IsShipEnabled = true });
        // The e-book is the only product that does not ship, and it is not put in the cart below.
        var ebook = await Add(new Product { Name = "E-book", Price = 45.50m, IsShipEnabled = false });
        await Add(new ProductCategory { ProductId = novel.Id, CategoryId = books.Id });
        await Add(new ProductCategory { ProductId = headphones.Id, CategoryId = electronics.Id });
        await Add(new ProductCategory { ProductId = ebook.Id, CategoryId = books.Id });
        // The cart holds two novels and one pair of headphones: 2 × 120.00 + 350.00 = 590.00 in
        // lira.
        foreach (var (product, quantity) in new[] { (novel, 2), (headphones, 1) })
            await Add(new ShoppingCartItem
            {
                CustomerId = customer.Id, ProductId = product.Id, Quantity = quantity, StoreId = store.Id,
                ShoppingCartType = ShoppingCartType.ShoppingCart, CreatedOnUtc = DateTime.UtcNow
            });

        // The account is inserted before the settings, so that its Id can be saved as the default
        // email account.
        var account = await Add(new EmailAccount { Email = "shop@example.com", DisplayName = "Example shop" });
        var settings = provider.GetRequiredService<ISettingService>();
        await settings.SaveSettingAsync(new EmailAccountSettings { DefaultEmailAccountId = account.Id });
        await settings.SaveSettingAsync(new OrderSettings { OnePageCheckoutEnabled = false });
        // Both Iyzico payment plug-ins are turned on, one system name from each plug-in's defaults
        // class.
        await settings.SaveSettingAsync(new PaymentSettings
        {
            ActivePaymentMethodSystemNames = new() { IyzicoPaymentDefault.SystemName, PaymentIyzicoDefaults.SystemName }
        });

        var localization = provider.GetRequiredService<ILocalizationService>();
        // Both languages get the same four keys, each stored under its own language Id.
        await localization.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
        {
            ["Admin.Plugins.Saved"] = "The plugin has been updated successfully.",
            ["Payment.CardholderName.Required"] = "Enter cardholder name",
            ["Payment.CardholderName"] = "Cardholder name",
            ["Payment.CardNumber"] = "Card number"
        }, english.Id);
        await localization.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
        {
            ["Admin.Plugins.Saved"] = "Eklenti başarıyla güncellendi.",
            ["Payment.CardholderName.Required"] = "Kart sahibinin adını girin",
            ["Payment.CardholderName"] = "Kart sahibi",
            ["Payment.CardNumber"] = "Kart numarası"
        }, turkish.Id);
    }
}
