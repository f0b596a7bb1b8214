// Stand-in for the nopCommerce host: registers the host's services, settings and plug-ins.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddNopServices(this IServiceCollection services, DataSettings dataSettings)
        {
            services.AddHttpContextAccessor();
            services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
            services.AddSingleton(dataSettings);
            services.AddSingleton<MigrationManager>();
            services.AddScoped<NopDataConnection>();
            services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));

            services.AddScoped<IWorkContext, WebWorkContext>();
            services.AddScoped<IStoreContext, WebStoreContext>();
            services.AddScoped<IWebHelper, WebHelper>();
            services.AddScoped<ISettingService, SettingService>();
            services.AddScoped<ILanguageService, LanguageService>();
            services.AddScoped<ILocalizationService, LocalizationService>();
            services.AddScoped<ICategoryService, CategoryService>();
            services.AddScoped<IProductService, ProductService>();
            services.AddScoped<IPriceCalculationService, PriceCalculationService>();
            services.AddScoped<IAddressService, AddressService>();
            services.AddScoped<IGenericAttributeService, GenericAttributeService>();
            services.AddScoped<IAddressAttributeService, AddressAttributeService>();
            services.AddScoped<IAddressAttributeParser, AddressAttributeParser>();
            services.AddScoped<ICountryService, CountryService>();
            services.AddScoped<IStateProvinceService, StateProvinceService>();
            services.AddScoped<ICurrencyService, CurrencyService>();
            services.AddScoped<ICustomerService, CustomerService>();
            services.AddScoped<IDiscountService, DiscountService>();
            services.AddScoped<ILogger, DefaultLogger>();
            services.AddScoped<IQueuedEmailService, QueuedEmailService>();
            services.AddScoped<IEmailAccountService, EmailAccountService>();
            services.AddScoped<IWorkflowMessageService, WorkflowMessageService>();
            services.AddScoped<INotificationService, NotificationService>();
            services.AddScoped<IShoppingCartService, ShoppingCartService>();
            services.AddScoped<IOrderTotalCalculationService, OrderTotalCalculationService>();
            services.AddScoped<IOrderService, OrderService>();
            services.AddScoped<IOrderProcessingService, OrderProcessingService>();
            services.AddScoped<IPermissionService, PermissionService>();
            services.AddScoped<IPaymentService, PaymentService>();
            services.AddScoped<IPaymentPluginManager, PaymentPluginManager>();
            services.AddScoped<PluginManager>();
            return services;
        }

        /// <summary>Settings classes are loaded from the database for each request that takes them.</summary>
        public static IServiceCollection AddNopSettings<TSettings>(this IServiceCollection services) where TSettings : class, ISettings, new() =>
            services.AddScoped(provider => provider.GetRequiredService<ISettingService>().LoadSettingAsync<TSettings>().GetAwaiter().GetResult());

        /// <summary>Makes a plug-in known to the host; it is installed by <see cref="InstallPluginAsync"/>.</summary>
        public static IServiceCollection AddNopPlugin<TPlugin>(this IServiceCollection services, string systemName, string friendlyName)
            where TPlugin : class, IPlugin
        {
            services.AddScoped<TPlugin>();
            return services.AddSingleton(new PluginDescriptor { SystemName = systemName, FriendlyName = friendlyName, PluginType = typeof(TPlugin) });
        }

        /// <summary>Runs the plug-in's migrations, then its InstallAsync, which marks it installed.</summary>
        public static async Task InstallPluginAsync(this IServiceProvider services, string systemName)
        {
            using var scope = services.CreateScope();
            var manager = scope.ServiceProvider.GetRequiredService<PluginManager>();
            var descriptor = manager.Descriptors.First(d => d.SystemName == systemName);
            scope.ServiceProvider.GetRequiredService<MigrationManager>().ApplyUpMigrations(descriptor.PluginType.Assembly);
            await manager.Load(descriptor).InstallAsync();
        }
    }
}
