// Stand-in for the nopCommerce host: Nop.Core basics the plug-ins use.
using System;
using System.Threading.Tasks;
using LinqToDB.Mapping;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    /// <summary>Base class for every stored entity; Id is the table's identity key.</summary>
    public abstract class BaseEntity
    {
        [PrimaryKey, Identity]
        public int Id { get; set; }
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message)
        {
        }
    }

    public static class NopVersion
    {
        public const string CURRENT_VERSION = "4.60";
    }

    public static class CommonHelper
    {
        /// <summary>A random string of the given number of decimal digits.</summary>
        public static string GenerateRandomDigitCode(int length)
        {
            var chars = new char[length];
            for (var i = 0; i < length; i++)
                chars[i] = (char)('0' + Random.Shared.Next(10));
            return new string(chars);
        }
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Task<Language> GetWorkingLanguageAsync();
        Task<Currency> GetWorkingCurrencyAsync();
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        string GetCurrentIpAddress();
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>Marks a class whose properties are stored as settings.</summary>
    public interface ISettings
    {
    }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>A part that adds its services and middleware when the host starts.</summary>
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }
}

namespace Nop.Core.Http.Extensions
{
    using Microsoft.AspNetCore.Http;
    using Newtonsoft.Json;

    /// <summary>Keeps objects in the session as JSON; setting null removes the key.</summary>
    public static class SessionExtensions
    {
        public static void Set<T>(this ISession session, string key, T value)
        {
            if (value is null)
                session.Remove(key);
            else
                session.SetString(key, JsonConvert.SerializeObject(value));
        }

        public static T Get<T>(this ISession session, string key)
        {
            var value = session.GetString(key);
            return string.IsNullOrEmpty(value) ? default : JsonConvert.DeserializeObject<T>(value);
        }
    }
}
