/*
 * Static helpers that turn plugin settings and shop values into the option, currency, locale and
 * number formats the Iyzipay client works with.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Iyzipay;
using Iyzipay.Model;
using Nop.Plugin.Payments.PaymentIyzico.Enums;

namespace Nop.Plugin.Payments.PaymentIyzico.Helpers
{
    public static class PaymentIyzicoHelper
    {
        /// <summary>
        /// "Gets Options object required for Iyzico API calls"
        /// </summary>
        /// <returns>"Options object"</returns>
        public static Options GetApiContext(PaymentIyzicoSettings paymentIyzicoSettings)
        {
            // Keys are trimmed and stripped of inner spaces, and a null key becomes an empty
            // string. Only ModeId equal to ModType.Sandbox selects the sandbox host; any other
            // value selects production.
            return new Options
            {
                ApiKey = paymentIyzicoSettings.ApiKey?.Trim().Replace(" ", string.Empty) ?? "",
                SecretKey = paymentIyzicoSettings.SecretKey?.Trim().Replace(" ", string.Empty) ?? "",
                BaseUrl = paymentIyzicoSettings.ModeId == (int)ModType.Sandbox ? "https://sandbox-api.iyzipay.com" : "https://api.iyzipay.com"
            };
        }

        public static string GetIyzicoCurrency(string currencyCode)
        {
            // Null or empty input returns an empty string rather than the TRY fallback.
            if (string.IsNullOrEmpty(currencyCode))
                return string.Empty;

            var supportedCurrencies = new List<string>
            {
                $"{Currency.TRY}",
                $"{Currency.EUR}",
                $"{Currency.USD}",
                $"{Currency.GBP}",
                $"{Currency.IRR}",
                $"{Currency.NOK}",
                $"{Currency.RUB}",
                $"{Currency.CHF}"
            };

            // Matching is on the upper-cased code, so "eur" returns "EUR", while an unlisted code
            // such as "JPY" falls through to "TRY".
            var selectedCurrency = currencyCode.ToUpper();

            if (supportedCurrencies.Contains(selectedCurrency))
                return selectedCurrency;

            return $"{Currency.TRY}";
        }

        public static string GetLocale(string uniqueSeoCode)
        {
            // Null is treated as empty. Only "en" in any letter case yields EN; every other code
            // yields TR.
            if ((uniqueSeoCode ?? string.Empty).Equals($"{Locale.EN}", StringComparison.OrdinalIgnoreCase))
            {
                return $"{Locale.EN}";
            }

            return $"{Locale.TR}";   
            
        }

        public static decimal ToDecimal(string paidPrice)
        {
            // The fixed en-US culture makes "12.50" parse as 12.5 whatever the server culture is.
            // Convert.ToDecimal returns 0 for a null string, whereas DecimalParse below throws.
            return Convert.ToDecimal(paidPrice, new CultureInfo("en-US"));
        }

        public static decimal DecimalParse(string value)
        {
            return decimal.Parse(value, new CultureInfo("en-US"));
        }

        public static string ToString(decimal value)
        {
            // Always writes exactly two fraction digits, so 3.456 is rounded to 3.46.
            return value.ToString("0.00", new CultureInfo("en-EN"));
        }
    }
}
