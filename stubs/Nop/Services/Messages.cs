// Stand-in for the nopCommerce host: log, queued e-mails, e-mail accounts, workflow messages and
// notifications shown on the next page.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer customer = null);
        Task InformationAsync(string message, Exception exception = null, Customer customer = null);
    }

    public class DefaultLogger : ILogger
    {
        private readonly IRepository<Log> _logRepository;

        public DefaultLogger(IRepository<Log> logRepository) => _logRepository = logRepository;

        /// <summary>
        /// Only the level, the messages, the customer and the time are stored. nopCommerce's logger
        /// also records the request's IP address, page URL and referrer.
        /// </summary>
        public async Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer customer = null) =>
            await _logRepository.InsertAsync(new Log
            {
                LogLevelId = (int)logLevel,
                ShortMessage = shortMessage,
                FullMessage = fullMessage,
                CustomerId = customer?.Id,
                CreatedOnUtc = DateTime.UtcNow
            });

        public async Task InformationAsync(string message, Exception exception = null, Customer customer = null) =>
            await InsertLogAsync(LogLevel.Information, message, exception?.ToString() ?? string.Empty, customer);
    }
}

namespace Nop.Services.Messages
{
    public interface IQueuedEmailService
    {
        Task InsertQueuedEmailAsync(QueuedEmail queuedEmail);
    }

    public class QueuedEmailService : IQueuedEmailService
    {
        private readonly IRepository<QueuedEmail> _queuedEmailRepository;

        public QueuedEmailService(IRepository<QueuedEmail> queuedEmailRepository) => _queuedEmailRepository = queuedEmailRepository;

        public async Task InsertQueuedEmailAsync(QueuedEmail queuedEmail) => await _queuedEmailRepository.InsertAsync(queuedEmail);
    }

    public interface IEmailAccountService
    {
        Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
    }

    public class EmailAccountService : IEmailAccountService
    {
        private readonly IRepository<EmailAccount> _emailAccountRepository;

        public EmailAccountService(IRepository<EmailAccount> emailAccountRepository) => _emailAccountRepository = emailAccountRepository;

        public async Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => await _emailAccountRepository.GetByIdAsync(emailAccountId);
    }

    public interface IWorkflowMessageService
    {
        Task<IList<int>> SendOrderPaidCustomerNotificationAsync(Order order, int languageId);
        Task<IList<int>> SendOrderPaidStoreOwnerNotificationAsync(Order order, int languageId);
        Task<IList<int>> SendOrderCancelledCustomerNotificationAsync(Order order, int languageId);
    }

    /// <summary>Queues the order e-mails from the default e-mail account.</summary>
    public class WorkflowMessageService : IWorkflowMessageService
    {
        private readonly IQueuedEmailService _queuedEmailService;
        private readonly IEmailAccountService _emailAccountService;
        private readonly EmailAccountSettings _emailAccountSettings;
        private readonly IRepository<Customer> _customerRepository;

        public WorkflowMessageService(IQueuedEmailService queuedEmailService, IEmailAccountService emailAccountService,
            EmailAccountSettings emailAccountSettings, IRepository<Customer> customerRepository)
        {
            _queuedEmailService = queuedEmailService;
            _emailAccountService = emailAccountService;
            _emailAccountSettings = emailAccountSettings;
            _customerRepository = customerRepository;
        }

        /// <summary>
        /// No message template is used and languageId is ignored: every message gets the fixed
        /// subject and body built here, and one queued e-mail id comes back. nopCommerce renders
        /// the active template for the store and language with tokens, and returns no ids when that
        /// template is inactive.
        /// </summary>
        private async Task<IList<int>> QueueAsync(Order order, bool toStoreOwner, string subject)
        {
            var account = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId);
            var customer = await _customerRepository.GetByIdAsync(order.CustomerId);
            var email = new QueuedEmail
            {
                Priority = QueuedEmailPriority.High,
                From = account.Email,
                FromName = account.DisplayName,
                To = toStoreOwner ? account.Email : customer.Email,
                ToName = toStoreOwner ? account.DisplayName : $"{customer.FirstName} {customer.LastName}",
                Subject = $"Order #{order.Id} {subject}",
                Body = $"<p>Order #{order.Id} ({order.OrderGuid}) {subject}. Total: {order.OrderTotal:0.00}</p>",
                CreatedOnUtc = DateTime.UtcNow,
                EmailAccountId = account.Id
            };
            await _queuedEmailService.InsertQueuedEmailAsync(email);
            return new List<int> { email.Id };
        }

        public Task<IList<int>> SendOrderPaidCustomerNotificationAsync(Order order, int languageId) => QueueAsync(order, false, "has been paid");

        public Task<IList<int>> SendOrderPaidStoreOwnerNotificationAsync(Order order, int languageId) => QueueAsync(order, true, "has been paid");

        public Task<IList<int>> SendOrderCancelledCustomerNotificationAsync(Order order, int languageId) => QueueAsync(order, false, "has been cancelled");
    }

    public enum NotifyType
    {
        Success,
        Error
    }

    public class NotifyData
    {
        public NotifyType Type { get; set; }
        public string Message { get; set; }
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
        IList<NotifyData> TakeNotifications();
    }

    /// <summary>Keeps messages in TempData until the next page shows them.</summary>
    public class NotificationService : INotificationService
    {
        private const string Key = "nop.notifications";
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

        public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _tempDataDictionaryFactory = tempDataDictionaryFactory;
        }

        private ITempDataDictionary TempData => _tempDataDictionaryFactory.GetTempData(_httpContextAccessor.HttpContext);

        private void Add(NotifyType type, string message, bool encode)
        {
            var list = TakeNotifications();
            list.Add(new NotifyData { Type = type, Message = encode ? WebUtility.HtmlEncode(message) : message });
            TempData[Key] = JsonConvert.SerializeObject(list);
        }

        public void SuccessNotification(string message, bool encode = true) => Add(NotifyType.Success, message, encode);

        public void ErrorNotification(string message, bool encode = true) => Add(NotifyType.Error, message, encode);

        public IList<NotifyData> TakeNotifications() =>
            TempData[Key] is string json ? JsonConvert.DeserializeObject<List<NotifyData>>(json) : new List<NotifyData>();
    }
}
