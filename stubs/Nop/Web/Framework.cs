// Stand-in for the nopCommerce host: the Nop.Web.Framework parts the plug-ins use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public const string OrderDetailsBlock = "admin_order_details_block";
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;

    public interface ILocalizedLocaleModel
    {
        int LanguageId { get; set; }
    }

    public interface ILocalizedModel<TLocalizedModel> where TLocalizedModel : ILocalizedLocaleModel
    {
        IList<TLocalizedModel> Locales { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>Names a model property by a string resource key.</summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// DisplayName here is the resource key itself; nopCommerce's attribute returns that key's
        /// localized text for the current language.
        /// </summary>
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey) => ResourceKey = resourceKey;

        public string ResourceKey { get; }
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Lets only a customer with access to the admin panel through.</summary>
    public class AuthorizeAdminAttribute : TypeFilterAttribute
    {
        public AuthorizeAdminAttribute() : base(typeof(AuthorizeAdminFilter))
        {
        }

        private class AuthorizeAdminFilter : IAsyncAuthorizationFilter
        {
            private readonly IPermissionService _permissionService;

            public AuthorizeAdminFilter(IPermissionService permissionService) => _permissionService = permissionService;

            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel))
                    context.Result = Controllers.BaseController.AccessDenied(context.HttpContext.Request.Path);
            }
        }
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        internal static IActionResult AccessDenied(string pageUrl) =>
            new RedirectToActionResult("AccessDenied", "Security", new { area = string.Empty, pageUrl });

        /// <summary>Sends the customer to the host's access-denied page.</summary>
        protected virtual IActionResult AccessDeniedView() => AccessDenied(Request.Path);

        /// <summary>Adds one locale model per language and lets the caller fill it.</summary>
        protected virtual async Task AddLocalesAsync<TLocalizedModelLocal>(ILanguageService languageService,
            IList<TLocalizedModelLocal> locales, Func<TLocalizedModelLocal, int, Task> configure)
            where TLocalizedModelLocal : ILocalizedLocaleModel, new()
        {
            foreach (var language in await languageService.GetAllLanguagesAsync(true))
            {
                var locale = new TLocalizedModelLocal { LanguageId = language.Id };
                if (configure is not null)
                    await configure(locale, locale.LanguageId);
                locales.Add(locale);
            }
        }
    }

    public abstract class BasePluginController : BaseController
    {
    }

    public abstract class BasePaymentController : BasePluginController
    {
    }
}
