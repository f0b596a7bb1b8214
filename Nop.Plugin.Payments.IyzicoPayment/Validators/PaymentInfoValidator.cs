/*
 * Runs FluentValidation rules on the posted card fields. Error messages are looked up from locale
 * resources once, when the validator is built. The card number must pass a length and Luhn check,
 * the code must be 3 or 4 digits, and the month and year together must not be in the past.
 */
using System;
using System.Linq;
using FluentValidation;
using Nop.Plugin.Payments.IyzicoPayment.Models;
using Nop.Services.Localization;

namespace Nop.Plugin.Payments.IyzicoPayment.Validators;

/// <summary>
/// Checks the card form before the payment is sent.
/// </summary>
public class PaymentInfoValidator : AbstractValidator<PaymentInfoModel>
{
    public PaymentInfoValidator(ILocalizationService localizationService)
    {
        // Waits synchronously on the async lookup, so each message text is fixed for the life of
        // this validator instance.
        string Resource(string key) => localizationService.GetResourceAsync(key).GetAwaiter().GetResult();

        RuleFor(x => x.CardholderName).NotEmpty().WithMessage(Resource("Payment.CardholderName.Required"));
        RuleFor(x => x.CardNumber).Must(IsCardNumber).WithMessage(Resource("Plugins.Payments.IyzicoPayment.ErrorMessage.12"));
        RuleFor(x => x.CardCode).Matches(@"^\d{3,4}$").WithMessage(Resource("Plugins.Payments.IyzicoPayment.ErrorMessage.15"));
        // The rule sits on ExpireMonth but also reads ExpireYear from the model, so both fields
        // are judged together.
        RuleFor(x => x.ExpireMonth).Must((model, month) => IsNotExpired(month, model.ExpireYear))
            .WithMessage(Resource("Plugins.Payments.IyzicoPayment.ErrorMessage.17"));
    }

    /// <summary>
    /// 12 to 19 digits (spaces allowed between them) that pass the Luhn check.
    /// </summary>
    private static bool IsCardNumber(string cardNumber)
    {
        var digits = (cardNumber ?? string.Empty).Replace(" ", string.Empty);
        if (digits.Length is < 12 or > 19 || !digits.All(char.IsAsciiDigit))
            return false;
        // Luhn check: reading from the rightmost digit, every second digit is doubled and 9 is
        // taken off doubles above 9. For "4111 1111 1111 1111", the seven doubled 1s give 14, the
        // eight plain 1s give 8, and the doubled 4 gives 8. The sum is 30, so the number is valid.
        var sum = digits.Reverse().Select((c, i) => (c - '0') * (i % 2 == 1 ? 2 : 1)).Sum(d => d > 9 ? d - 9 : d);
        return sum % 10 == 0;
    }

    private static bool IsNotExpired(string month, string year)
    {
        // A non-numeric value or a month outside 1–12 fails. The year is compared as a four-digit
        // year, so "25" counts as long past.
        if (!int.TryParse(month, out var expireMonth) || !int.TryParse(year, out var expireYear) || expireMonth is < 1 or > 12)
            return false;
        var now = DateTime.Now;
        // A card stays valid through its whole expiry month.
        return expireYear > now.Year || (expireYear == now.Year && expireMonth >= now.Month);
    }
}
