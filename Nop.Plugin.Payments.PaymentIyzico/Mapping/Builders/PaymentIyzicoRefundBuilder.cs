/*
 * Defines the table schema for PaymentIyzicoRefund rows, which the installation migration uses
 * when it creates that table.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Payments.PaymentIyzico.Domains;

namespace Nop.Plugin.Payments.PaymentIyzico.Mapping.Builders;

public class PaymentIyzicoRefundBuilder : NopEntityBuilder<PaymentIyzicoRefund>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Both transaction and payment ids are required and capped at 50 characters, so longer ids
        // fail on insert. Amount is a required decimal. CreatedOnUtc falls back to the database's
        // current UTC time.
        table.WithColumn(nameof(PaymentIyzicoRefund.Id)).AsInt32().Identity().PrimaryKey()
            .WithColumn(nameof(PaymentIyzicoRefund.CustomerId)).AsInt32()
            .WithColumn(nameof(PaymentIyzicoRefund.PaymentTransactionId)).AsString(50).NotNullable()
            .WithColumn(nameof(PaymentIyzicoRefund.OrderId)).AsInt32()
            .WithColumn(nameof(PaymentIyzicoRefund.PaymentId)).AsString(50).NotNullable()
            .WithColumn(nameof(PaymentIyzicoRefund.Amount)).AsDecimal().NotNullable()
            .WithColumn(nameof(PaymentIyzicoRefund.CreatedOnUtc)).AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentUTCDateTime);
    }
}
