/*
 * Hosts the example web application in process, pointing its DatabasePath setting at a unique
 * temporary file that Dispose deletes. A single lazily created HttpClient with cookie handling
 * carries every request, so cookies set by responses or through UseCookie apply to all later
 * calls. The page helpers return the final path after redirects together with the HTML-decoded
 * body. WithAsync opens a DI scope with a stub HttpContext, so repositories and the settings
 * service can be used directly between requests.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Configuration;

namespace Nop.Tests;

/// <summary>The example host in process on a fresh database, driven through HTTP as a person would use it.</summary>
public sealed class Shop : WebApplicationFactory<Program>
{
    /// <summary>
    /// A new GUID per instance gives every Shop its own database file.
    /// </summary>
    private readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"nop-test-{Guid.NewGuid():N}.db");
    private HttpClient _client;

    /// <summary>
    /// The setting is applied while the host is built, so the first request already uses this file.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseSetting("DatabasePath", _databasePath);

    /// <summary>
    /// Created on first use; HandleCookies keeps the cookies returned by the site for the requests
    /// that follow.
    /// </summary>
    public HttpClient Client => _client ??= CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = true });

    public async Task<(string Url, string Html)> GetAsync(string url)
    {
        var response = await Client.GetAsync(url);
        // RequestMessage is the last request after redirects were followed, so Url is the final
        // path; the body is HTML-decoded so tests can match text with quotes or ö literally.
        return (response.RequestMessage!.RequestUri!.PathAndQuery, WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
    }

    public async Task<(string Url, string Html)> PostAsync(string url, IEnumerable<KeyValuePair<string, string>> form)
    {
        var response = await Client.PostAsync(url, new FormUrlEncodedContent(form));
        return (response.RequestMessage!.RequestUri!.PathAndQuery, WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
    }

    /// <summary>Posts the page's form the way a browser does, with its anti-forgery token.</summary>
    public async Task<(string Url, string Html)> SubmitAsync(string url, Dictionary<string, string> fields)
    {
        var (_, html) = await GetAsync(url);
        // If the page has no token field, an empty token is posted.
        var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        // The token is appended after the caller's fields.
        return await PostAsync(url, fields.Append(new("__RequestVerificationToken", token)));
    }

    /// <summary>Picks the payment method on the cart page and opens the payment info page.</summary>
    public Task<(string Url, string Html)> ChooseAsync(string systemName) =>
        PostAsync("/ShoppingCart/SelectPaymentMethod", new Dictionary<string, string> { ["paymentMethod"] = systemName });

    /// <summary>Picks the customer, language or currency by its id cookie ("Nop.customer", "Nop.language", "Nop.currency").</summary>
    public void UseCookie(string name, int id) => Client.DefaultRequestHeaders.Add("Cookie", $"{name}={id}");

    public async Task<Customer> AddGuestAsync()
    {
        // Only a GUID and an e-mail are set; the tests use this customer as a non-admin identity.
        var customer = new Customer { CustomerGuid = Guid.NewGuid(), Email = "guest@example.com" };
        await WithAsync(async provider => { await provider.GetRequiredService<IRepository<Customer>>().InsertAsync(customer); return 0; });
        return customer;
    }

    public async Task<T> WithAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext =
            new DefaultHttpContext { RequestServices = scope.ServiceProvider, Request = { Scheme = "http", Host = new HostString("localhost") } };
        return await action(scope.ServiceProvider);
    }

    /// <summary>Presses the plug-in's Uninstall button on the admin orders list.</summary>
    public async Task<(string Url, string Html)> UninstallAsync(string systemName)
    {
        var (_, list) = await GetAsync("/Admin/Order/List");
        // Groups[1] is the form's action path; if the list has no such form, an empty path is
        // posted.
        var action = Regex.Match(list, $"<form method=\"post\" action=\"(/Admin/Plugin/Uninstall/{systemName})\"").Groups[1].Value;
        return await PostAsync(action, []);
    }

    /// <summary>Takes the product out of its categories, as a product that was never put in one.</summary>
    public Task RemoveFromCategoriesAsync(string productName) => WithAsync(async provider =>
    {
        // The product is matched by exact name, and each of its ProductCategory links is then
        // deleted one by one.
        var product = await provider.GetRequiredService<IRepository<Product>>().Table.FirstOrDefaultAsync(p => p.Name == productName);
        var links = provider.GetRequiredService<IRepository<ProductCategory>>();
        foreach (var link in await links.Table.Where(l => l.ProductId == product.Id).ToListAsync())
            await links.DeleteAsync(link);
        return 0;
    });

    /// <summary>
    /// Ordering by Id makes index 0 the earliest inserted row.
    /// </summary>
    public Task<List<T>> ListAsync<T>() where T : Nop.Core.BaseEntity =>
        WithAsync(provider => provider.GetRequiredService<IRepository<T>>().Table.OrderBy(e => e.Id).ToListAsync());

    /// <summary>
    /// Loaded in a fresh scope on each call, so the result reflects the last save.
    /// </summary>
    public Task<T> SettingsAsync<T>() where T : ISettings, new() =>
        WithAsync(provider => provider.GetRequiredService<ISettingService>().LoadSettingAsync<T>());

    public Task SaveAsync<T>(T settings) where T : ISettings, new() =>
        WithAsync(async provider => { await provider.GetRequiredService<ISettingService>().SaveSettingAsync(settings); return 0; });

    public Task UpdateAsync<T>(T entity) where T : Nop.Core.BaseEntity =>
        WithAsync(async provider => { await provider.GetRequiredService<IRepository<T>>().UpdateAsync(entity); return 0; });

    protected override void Dispose(bool disposing)
    {
        // The host is disposed before the file is deleted, so the application has stopped before
        // its database file is removed.
        base.Dispose(disposing);
        File.Delete(_databasePath);
    }
}
