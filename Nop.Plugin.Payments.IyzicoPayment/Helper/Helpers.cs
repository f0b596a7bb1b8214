/*
 * Static helpers with no shared state for the Iyzico plugin. They compute the current cart total
 * through nopCommerce services, and they parse and format decimals under a fixed culture. They
 * also turn plugin settings, currency codes and language codes into the values that the Iyzipay
 * client library takes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Iyzipay;
using Iyzipay.Model;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Directory;
using Nop.Services.Orders;

namespace Nop.Plugin.Payments.IyzicoPayment.Helper;

public static class Helpers
{
    /// <summary>
    /// Gets ShoppingCartTotalAsync value
    /// </summary>
    /// <param name="shoppingCartService">ShoppingCartService</param>
    /// <param name="workContext">WorkContext</param>
    /// <param name="storeContext">StoreContext</param>
    /// <param name="orderTotalCalculationService">OrderTotalCalculationService</param>
    /// <param name="currencyService">CurrencyService</param>
    /// <param name="withCommission">Should payment fee be used?</param>
    /// <param name="convertCurrency">Convert currency</param>
    /// <returns>Shopping cart total</returns>
    public static async Task<decimal> GetOrderTotalAsync(IShoppingCartService shoppingCartService,
        IWorkContext workContext,
        IStoreContext storeContext,
        IOrderTotalCalculationService orderTotalCalculationService,
        ICurrencyService currencyService,
        bool withCommission,
        bool convertCurrency)
    {
        // Loads the current customer's shopping cart for the current store; wishlist items are not
        // included.
        var shoppingCart = await shoppingCartService.GetShoppingCartAsync(await workContext.GetCurrentCustomerAsync(),
            ShoppingCartType.ShoppingCart, (await storeContext.GetCurrentStoreAsync()).Id);

        // Only the total is kept from the tuple. withCommission decides whether the payment
        // method's extra fee is added to it.
        var (shoppingCartTotal, _, _, _, _, _) =
            await orderTotalCalculationService.GetShoppingCartTotalAsync(shoppingCart, usePaymentMethodAdditionalFee: withCommission);

        // A null total (the cart total could not be computed) becomes 0. Otherwise it is rounded
        // to cents, e.g. 123.456 becomes 123.46.
        var orderTotal = Math.Round(shoppingCartTotal ?? 0, 2);

        var currency = await workContext.GetWorkingCurrencyAsync();

        // Conversion is skipped for a zero total, so 0 is returned as is. A nonzero total is
        // converted from the primary store currency to the customer's working currency and rounded
        // again to two places.
        if (orderTotal != 0 && convertCurrency)
        {
            var total = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(orderTotal, currency);
            return Math.Round(total, 2);
        }

        return orderTotal;
    }

    /// <summary>
    /// To decimal string using standart culture
    /// </summary>
    /// <param name="paidPrice">Paid price</param>
    /// <returns>System.Decimal.</returns>
    public static decimal ToDecimal(string paidPrice)
    {
        // en-US is fixed so that "12.5" parses as twelve and a half whatever the server culture
        // is. Convert.ToDecimal returns 0 for a null string.
        var ci = new CultureInfo("en-US");
        return Convert.ToDecimal(paidPrice, ci);
    }

    /// <summary>
    /// To decimal string using standart culture
    /// </summary>
    /// <param name="value">String</param>
    /// <returns>System.Decimal.</returns>
    public static decimal DecimalParse(this string value)
    {
        // Same parse as ToDecimal, but decimal.Parse throws on null instead of returning 0.
        var ci = new CultureInfo("en-US");
        return decimal.Parse(value, ci);
    }

    /// <summary>
    /// To decimal string using standart culture
    /// </summary>
    /// <param name="value">String</param>
    /// <returns>System.Decimal.</returns>
    public static string ToString(decimal value)
    {
        // Always two decimal places, e.g. 3m gives "3.00" and 12.5m gives "12.50".
        var ci = new CultureInfo("en-EN");
        return value.ToString("0.00", ci);
    }

    /// <summary>
    /// Encode end month
    /// </summary>
    /// <param name="month">Number Month</param>
    /// <returns>Format Month</returns>
    public static string EncodeExpireMonth(int month)
    {
        // Pads single-digit months to two characters, e.g. 3 gives "03" while 12 stays "12".
        return month.ToString().Length == 1 ? "0" + month.ToString() : month.ToString();
    }

    /// <summary>
    /// Creates Iyzipay api context
    /// </summary>
    /// <param name="iyzicoPaymentSettings">Iyzico Payment Settings</param>
    /// <returns>API Context</returns>
    public static Options GetApiContext(this IyzicoPaymentSettings iyzicoPaymentSettings)
    {
        // Trims the keys and removes inner spaces, and a null key becomes an empty string. ModeId
        // 10 selects the sandbox endpoint, and any other value selects the live endpoint.
        return new Options
        {
            ApiKey = iyzicoPaymentSettings.ApiKey?.Trim().Replace(" ", string.Empty) ?? string.Empty,
            SecretKey = iyzicoPaymentSettings.SecretKey?.Trim().Replace(" ", string.Empty) ?? string.Empty,
            BaseUrl = iyzicoPaymentSettings.ModeId == 10
                ? "https://sandbox-api.iyzipay.com"
                : "https://api.iyzipay.com"
        };
    }

    /// <summary>
    /// Null or empty input returns an empty string rather than a default currency.
    /// </summary>
    public static string GetIyzicoCurrency(this string currencyCode)
    {
        if (string.IsNullOrEmpty(currencyCode))
            return string.Empty;

        // The enum member names, such as "TRY" and "USD", are the codes accepted here.
        var availableCurrency = new List<string>
        {
            $"{Iyzipay.Model.Currency.TRY}",
            $"{Iyzipay.Model.Currency.EUR}",
            $"{Iyzipay.Model.Currency.USD}",
            $"{Iyzipay.Model.Currency.GBP}",
            $"{Iyzipay.Model.Currency.IRR}",
            $"{Iyzipay.Model.Currency.NOK}",
            $"{Iyzipay.Model.Currency.RUB}",
            $"{Iyzipay.Model.Currency.CHF}"
        };

        // The check is case-insensitive because the input is upper-cased first, so "usd" returns
        // "USD".
        var selectedCurrency = currencyCode.ToUpper();
        if (availableCurrency.Contains(selectedCurrency))
        {
            return selectedCurrency;
        }

        // An unlisted code falls back to TRY, e.g. "JPY" returns "TRY".
        return $"{Iyzipay.Model.Currency.TRY}";
    }

    public static string GetLocale(this string uniqueSeoCode)
    {
        var localeEn = $"{Locale.EN}";
        // The match ignores case and treats null as empty, so "en" gives EN, while null or any
        // other code gives TR.
        if ((uniqueSeoCode ?? string.Empty).Equals(localeEn, StringComparison.OrdinalIgnoreCase))
        {
            return $"{Locale.EN}";
        }

        return $"{Locale.TR}";
    }
}
