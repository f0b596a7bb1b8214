// Stand-in for the nopCommerce host: who is shopping, in which language and currency, in which store.
// The current customer, language and currency are picked by the cookies "Nop.customer",
// "Nop.language" and "Nop.currency" (ids); without them: the first administrator, the first
// language and the primary currency.
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Core
{
    public class WebWorkContext : IWorkContext
    {
        public const string CustomerCookie = "Nop.customer";
        public const string LanguageCookie = "Nop.language";
        public const string CurrencyCookie = "Nop.currency";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<Language> _languageRepository;
        private readonly IRepository<Currency> _currencyRepository;

        public WebWorkContext(IHttpContextAccessor httpContextAccessor, IRepository<Customer> customerRepository,
            IRepository<Language> languageRepository, IRepository<Currency> currencyRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _customerRepository = customerRepository;
            _languageRepository = languageRepository;
            _currencyRepository = currencyRepository;
        }

        private int? CookieId(string name) =>
            int.TryParse(_httpContextAccessor.HttpContext?.Request.Cookies[name], out var id) ? id : null;

        /// <summary>
        /// A customer id cookie that matches nobody falls back to the first administrator.
        /// nopCommerce instead reads a customer GUID cookie and, failing that, creates a new guest
        /// customer.
        /// </summary>
        public async Task<Customer> GetCurrentCustomerAsync() =>
            await _customerRepository.GetByIdAsync(CookieId(CustomerCookie))
            ?? await _customerRepository.Table.Where(c => c.IsAdmin).OrderBy(c => c.Id).FirstOrDefaultAsync();

        public async Task<Language> GetWorkingLanguageAsync() =>
            await _languageRepository.GetByIdAsync(CookieId(LanguageCookie))
            ?? await _languageRepository.Table.OrderBy(l => l.Id).FirstOrDefaultAsync();

        public async Task<Currency> GetWorkingCurrencyAsync() =>
            await _currencyRepository.GetByIdAsync(CookieId(CurrencyCookie))
            ?? await _currencyRepository.Table.Where(c => c.Rate == 1).OrderBy(c => c.Id).FirstOrDefaultAsync();
    }

    /// <summary>One store; settings are edited for all stores (scope 0).</summary>
    public class WebStoreContext : IStoreContext
    {
        private readonly IRepository<Store> _storeRepository;

        public WebStoreContext(IRepository<Store> storeRepository) => _storeRepository = storeRepository;

        /// <summary>
        /// The first store by id is returned whatever the request's host. nopCommerce picks the
        /// store whose hosts match the request.
        /// </summary>
        public async Task<Store> GetCurrentStoreAsync() => await _storeRepository.Table.OrderBy(s => s.Id).FirstOrDefaultAsync();

        public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(0);
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        /// <summary>The address the current request came to, ending with "/".</summary>
        public string GetStoreLocation(bool? useSsl = null)
        {
            var request = _httpContextAccessor.HttpContext.Request;
            return $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }

        public string GetCurrentIpAddress() =>
            _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? string.Empty;
    }
}
