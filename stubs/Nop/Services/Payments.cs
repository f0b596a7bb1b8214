// Stand-in for the nopCommerce host: plug-in, payment and widget contracts, and the payment
// plug-in manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;

namespace Nop.Services.Plugins
{
    /// <summary>What the host knows of an installed plug-in.</summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public Type PluginType { get; set; }
        public bool Installed { get; set; }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }

        public virtual string GetConfigurationPageUrl() => null;

        /// <summary>
        /// Installing here sets the descriptor's Installed flag and uninstalling clears it; in
        /// nopCommerce the base InstallAsync and UninstallAsync do nothing and the plug-in service
        /// records which plug-ins are installed.
        /// </summary>
        public virtual Task InstallAsync()
        {
            PluginDescriptor.Installed = true;
            return Task.CompletedTask;
        }

        public virtual Task UninstallAsync()
        {
            PluginDescriptor.Installed = false;
            return Task.CompletedTask;
        }
    }

    /// <summary>The plug-ins the host knows, each created from the services with its descriptor.</summary>
    public class PluginManager
    {
        private readonly IEnumerable<PluginDescriptor> _descriptors;
        private readonly IServiceProvider _serviceProvider;

        public PluginManager(IEnumerable<PluginDescriptor> descriptors, IServiceProvider serviceProvider)
        {
            _descriptors = descriptors;
            _serviceProvider = serviceProvider;
        }

        public IEnumerable<PluginDescriptor> Descriptors => _descriptors;

        public IPlugin Load(PluginDescriptor descriptor)
        {
            var plugin = (IPlugin)_serviceProvider.GetRequiredService(descriptor.PluginType);
            plugin.PluginDescriptor = descriptor;
            return plugin;
        }

        public IEnumerable<T> LoadInstalled<T>() where T : class, IPlugin =>
            _descriptors.Where(d => d.Installed && typeof(T).IsAssignableFrom(d.PluginType)).Select(d => (T)Load(d));
    }
}

namespace Nop.Services.Cms
{
    using Nop.Services.Plugins;

    public interface IWidgetPlugin : IPlugin
    {
        bool HideInWidgetList { get; }
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
    }
}

namespace Nop.Services.Payments
{
    using Nop.Services.Plugins;

    public enum RecurringPaymentType
    {
        NotSupported = 0,
        Manual = 10,
        Automatic = 20
    }

    public enum PaymentMethodType
    {
        Unknown = 0,
        Standard = 10,
        Redirection = 15,
        Button = 20
    }

    public class ProcessPaymentRequest
    {
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public Guid OrderGuid { get; set; }
        public decimal OrderTotal { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public string CreditCardType { get; set; }
        public string CreditCardName { get; set; }
        public string CreditCardNumber { get; set; }
        public int CreditCardExpireYear { get; set; }
        public int CreditCardExpireMonth { get; set; }
        public string CreditCardCvv2 { get; set; }
        public Dictionary<string, object> CustomValues { get; set; } = new();
    }

    public abstract class PaymentResult
    {
        public IList<string> Errors { get; set; } = new List<string>();
        public bool Success => !Errors.Any();
        public void AddError(string error) => Errors.Add(error);
    }

    public class ProcessPaymentResult : PaymentResult
    {
        public PaymentStatus NewPaymentStatus { get; set; } = PaymentStatus.Pending;
        public string AuthorizationTransactionId { get; set; }
        public bool AllowStoringCreditCardNumber { get; set; }
    }

    public class PostProcessPaymentRequest
    {
        public Order Order { get; set; }
    }

    public class CapturePaymentRequest
    {
        public Order Order { get; set; }
    }

    public class CapturePaymentResult : PaymentResult
    {
    }

    public class RefundPaymentRequest
    {
        public Order Order { get; set; }
        public decimal AmountToRefund { get; set; }
        public bool IsPartialRefund { get; set; }
    }

    public class RefundPaymentResult : PaymentResult
    {
        public PaymentStatus NewPaymentStatus { get; set; } = PaymentStatus.Pending;
    }

    public class VoidPaymentRequest
    {
        public Order Order { get; set; }
    }

    public class VoidPaymentResult : PaymentResult
    {
    }

    public class CancelRecurringPaymentRequest
    {
        public Order Order { get; set; }
    }

    public class CancelRecurringPaymentResult : PaymentResult
    {
    }

    public interface IPaymentMethod : IPlugin
    {
        Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest);
        Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest);
        Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart);
        Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart);
        Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest);
        Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest);
        Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest);
        Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest);
        Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest);
        Task<bool> CanRePostProcessPaymentAsync(Order order);
        Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form);
        Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form);
        Type GetPublicViewComponent();
        Task<string> GetPaymentMethodDescriptionAsync();
        bool SupportCapture { get; }
        bool SupportPartiallyRefund { get; }
        bool SupportRefund { get; }
        bool SupportVoid { get; }
        RecurringPaymentType RecurringPaymentType { get; }
        PaymentMethodType PaymentMethodType { get; }
        bool SkipPaymentInfo { get; }
    }

    /// <summary>Payment services; plug-in 002 takes it but calls none of its members.</summary>
    public interface IPaymentService
    {
    }

    /// <summary>
    /// Both IPaymentService and this class are empty in the stub; the nopCommerce payment service
    /// carries operations such as processing payments, refunds and additional handling fees.
    /// </summary>
    public class PaymentService : IPaymentService
    {
    }

    /// <summary>
    /// Both methods take only the system name here; in nopCommerce they also take an optional
    /// customer and store id and filter by them.
    /// </summary>
    public interface IPaymentPluginManager
    {
        Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName);
        Task<bool> IsPluginActiveAsync(string systemName);
    }

    /// <summary>Loads payment plug-ins by system name; active means installed and listed in the payment settings.</summary>
    public class PaymentPluginManager : IPaymentPluginManager
    {
        private readonly PluginManager _pluginManager;
        private readonly PaymentSettings _paymentSettings;

        public PaymentPluginManager(PluginManager pluginManager, PaymentSettings paymentSettings)
        {
            _pluginManager = pluginManager;
            _paymentSettings = paymentSettings;
        }

        public Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName)
        {
            var descriptor = _pluginManager.Descriptors.FirstOrDefault(d =>
                d.Installed && d.SystemName == systemName && typeof(IPaymentMethod).IsAssignableFrom(d.PluginType));
            return Task.FromResult(descriptor is null ? null : (IPaymentMethod)_pluginManager.Load(descriptor));
        }

        public async Task<bool> IsPluginActiveAsync(string systemName) =>
            await LoadPluginBySystemNameAsync(systemName) is not null
            && _paymentSettings.ActivePaymentMethodSystemNames.Contains(systemName);
    }
}
