/*
 * Defines the FluentMigrator table for PaymentIyzicoItem with an identity key, a required link to
 * a PaymentIyzicoPay row, product and type columns, and an optional transaction id and prices.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Payments.PaymentIyzico.Domains;

namespace Nop.Plugin.Payments.PaymentIyzico.Mapping.Builders;

/// <summary>
/// Maps PaymentIyzicoItem, one row per paid basket line.
/// </summary>
public class PaymentIyzicoItemBuilder : NopEntityBuilder<PaymentIyzicoItem>
{
    /// <summary>
    /// Each column is named with nameof, so renaming a property also renames its column.
    /// </summary>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Deleting a PaymentIyzicoPay row also deletes its item rows, by the cascade rule.
        // CreatedOnUtc takes the database's current UTC time when an insert gives no value.
        table.WithColumn(nameof(PaymentIyzicoItem.Id)).AsInt32().Identity().PrimaryKey()
            .WithColumn(nameof(PaymentIyzicoItem.IyzicoPaymentId)).AsInt32()
            .ForeignKey($"FK_{nameof(PaymentIyzicoPay)}_{nameof(PaymentIyzicoItem)}_{nameof(PaymentIyzicoItem.IyzicoPaymentId)}", nameof(PaymentIyzicoPay), nameof(PaymentIyzicoPay.Id)).OnDelete(System.Data.Rule.Cascade)
            .WithColumn(nameof(PaymentIyzicoItem.PaymentTransactionId)).AsString(50).Nullable()
            .WithColumn(nameof(PaymentIyzicoItem.ProductId)).AsInt32()
            .WithColumn(nameof(PaymentIyzicoItem.Price)).AsDecimal().Nullable()
            .WithColumn(nameof(PaymentIyzicoItem.PaidPrice)).AsDecimal().Nullable()
            .WithColumn(nameof(PaymentIyzicoItem.Type)).AsString(50).NotNullable()
            .WithColumn(nameof(PaymentIyzicoItem.CreatedOnUtc)).AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentUTCDateTime);
    }
}
