/*
 * Defines the table schema for PaymentIyzicoPay rows, which the installation migration uses when
 * it creates that table.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Payments.PaymentIyzico.Domains;

namespace Nop.Plugin.Payments.PaymentIyzico.Mapping.Builders;

public class PaymentIyzicoBuilder : NopEntityBuilder<PaymentIyzicoPay>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Id is an identity primary key. BasketId is required, capped at 50 characters and indexed
        // for lookups. PaymentId allows null and is capped at 50 characters. Token is unbounded.
        // CreatedOnUtc defaults to the database's current UTC time when an insert omits it.
        table.WithColumn(nameof(PaymentIyzicoPay.Id)).AsInt32().Identity().PrimaryKey()
            .WithColumn(nameof(PaymentIyzicoPay.CustomerId)).AsInt32()
            .WithColumn(nameof(PaymentIyzicoPay.BasketId)).AsString(50).NotNullable().Indexed()
            .WithColumn(nameof(PaymentIyzicoPay.PaymentId)).AsString(50).Nullable()
            .WithColumn(nameof(PaymentIyzicoPay.Price)).AsDecimal().Nullable()
            .WithColumn(nameof(PaymentIyzicoPay.PaidPrice)).AsDecimal().Nullable()
            .WithColumn(nameof(PaymentIyzicoPay.Installment)).AsInt32().Nullable()
            .WithColumn(nameof(PaymentIyzicoPay.Token)).AsString().Nullable()
            .WithColumn(nameof(PaymentIyzicoPay.CreatedOnUtc)).AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentUTCDateTime);
    }
}
