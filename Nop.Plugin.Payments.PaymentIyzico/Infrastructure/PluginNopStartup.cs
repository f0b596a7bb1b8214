/*
 * Hooks the plugin into nopCommerce startup. It registers the view location expander so Razor
 * looks in the plugin's view folders, and it registers the payment service.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Plugin.Payments.PaymentIyzico.Services;

namespace Nop.Plugin.Payments.PaymentIyzico.Infrastructure
{
    public class PluginNopStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<RazorViewEngineOptions>(options =>
            {
                options.ViewLocationExpanders.Add(new ViewLocationExpander());
            });            
            // A scoped lifetime gives one PaymentIyzicoService instance per request.
            services.AddScoped<IPaymentIyzicoService, PaymentIyzicoService>();
        }
        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Sets this startup's position among the INopStartup classes.
        /// </summary>
        public int Order => 11;

    }
}
