/*
 * Puts the plugin's view folder in front of the default Razor locations, choosing the admin folder
 * for the Admin area and the public folder otherwise.
 */
using Microsoft.AspNetCore.Mvc.Razor;
using System.Collections.Generic;
using System.Linq;

namespace Nop.Plugin.Payments.PaymentIyzico.Infrastructure
{
    public class ViewLocationExpander : IViewLocationExpander
    {
        /// <summary>
        /// No values are added to the lookup cache key, because expansion depends only on area,
        /// controller and view name.
        /// </summary>
        public void PopulateValues(ViewLocationExpanderContext context)
        {
        }

        public IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
        {
            // Example: Admin area, controller PaymentIyzico, view Configure resolves first to
            // /Plugins/PaymentIyzico/Areas/Admin/Views/PaymentIyzico/Configure.cshtml. Prepending
            // means a plugin view wins over a default one with the same name.
            if (context.AreaName == "Admin")
            {
                viewLocations = new[] { $"/Plugins/PaymentIyzico/Areas/Admin/Views/{context.ControllerName}/{context.ViewName}.cshtml" }
                    .Concat(viewLocations);
            }
            else
            {
                viewLocations = new[] { $"/Plugins/PaymentIyzico/Views/{context.ControllerName}/{context.ViewName}.cshtml" }
                    .Concat(viewLocations);
            }

            return viewLocations;
        }
    }
}
