// The example host: a short ASP.NET Core MVC shop that does nopCommerce's part for the two
// plug-ins, on a new SQLite database each start.
using Microsoft.Extensions.FileProviders;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Example;
using Nop.Plugin.Payments.IyzicoPayment;
using Nop.Plugin.Payments.PaymentIyzico;
using Nop.Web.Framework.Infrastructure.Extensions;
using Nop.Web.Framework.Mvc.Routing;

var builder = WebApplication.CreateBuilder(args);

// The DatabasePath setting, or App_Data/nop.db by default, is resolved against the content root.
var databasePath = Path.GetFullPath(builder.Configuration["DatabasePath"] ?? "App_Data/nop.db", builder.Environment.ContentRootPath);
Directory.CreateDirectory(Path.GetDirectoryName(databasePath)!);
// Deleting the file makes each start build a new database. File.Delete does nothing if the file is
// not there.
File.Delete(databasePath);
var dataSettings = new DataSettings($"Data Source={databasePath};Pooling=False");

// Both plugin assemblies feed MVC discovery, the startup classes and the route providers below.
var pluginAssemblies = new[] { typeof(IyzicoPaymentProcess).Assembly, typeof(PaymentProcessor).Assembly };
var mvc = builder.Services.AddControllersWithViews()
    .AddSessionStateTempDataProvider()
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)));
foreach (var assembly in pluginAssemblies)
    mvc.AddApplicationPart(assembly);
// Session needs a distributed cache. The in-memory one keeps session data only for this process.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();

builder.Services.AddNopServices(dataSettings)
    .AddNopSettings<IyzicoPaymentSettings>()
    .AddNopSettings<PaymentIyzicoSettings>()
    .AddNopSettings<OrderSettings>()
    .AddNopSettings<PaymentSettings>()
    .AddNopSettings<EmailAccountSettings>()
    .AddNopPlugin<IyzicoPaymentProcess>(IyzicoPaymentDefault.SystemName, "Iyzico card payment")
    .AddNopPlugin<PaymentProcessor>(PaymentIyzicoDefaults.SystemName, "Iyzico hosted checkout");

// Creates one instance, by parameterless constructor, of every concrete type in the plugin
// assemblies that can be assigned to T.
T[] Create<T>() => pluginAssemblies.SelectMany(a => a.GetTypes())
    .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract).Select(t => (T)Activator.CreateInstance(t)!).ToArray();
// Startups are sorted by Order once, and the same order is used for ConfigureServices and for
// Configure.
var startups = Create<INopStartup>().OrderBy(s => s.Order).ToArray();
foreach (var startup in startups)
    startup.ConfigureServices(builder.Services, builder.Configuration);

var app = builder.Build();

// Host tables come first, then seed data, then each plugin's install step.
dataSettings.CreateHostTables();
await Seed.RunAsync(app.Services);
await app.Services.InstallPluginAsync(IyzicoPaymentDefault.SystemName);
await app.Services.InstallPluginAsync(PaymentIyzicoDefaults.SystemName);

app.UseStaticFiles();
// Session is enabled before routing and endpoints, so components and controllers can read it.
app.UseSession();
app.UseRouting();
foreach (var startup in startups)
    startup.Configure(app);

// Fixed checkout routes come first. Plugin routes follow by descending Priority, and the catch-all
// default route goes last.
app.MapControllerRoute("CheckoutCompleted", "checkout/completed/{orderId:int}", new { controller = "Checkout", action = "Completed" });
app.MapControllerRoute("CheckoutOnePage", "onepagecheckout", new { controller = "Checkout", action = "OnePageCheckout" });
app.MapControllerRoute("CheckoutConfirm", "checkout/confirm", new { controller = "Checkout", action = "Confirm" });
foreach (var routeProvider in Create<IRouteProvider>().OrderByDescending(r => r.Priority))
    routeProvider.RegisterRoutes(app);
app.MapControllerRoute("default", "{controller=ShoppingCart}/{action=Cart}/{id?}");

app.Run();

public partial class Program;
