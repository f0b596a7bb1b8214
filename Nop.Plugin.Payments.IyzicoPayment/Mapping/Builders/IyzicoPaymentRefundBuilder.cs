/*
 * Defines the database table for refund records, with the column names taken from the property
 * names of the refund entity.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Payments.IyzicoPayment.Domains;

namespace Nop.Plugin.Payments.IyzicoPayment.Mapping.Builders;

public class IyzicoPaymentRefundBuilder : NopEntityBuilder<IyzicoPaymentRefund>
{
    /// <summary>
    /// The transaction id, payment id and amount are required, and both ids are limited to 50
    /// characters. CreatedOnUtc defaults to the database's current time.
    /// </summary>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(IyzicoPaymentRefund.Id)).AsInt32().Identity().PrimaryKey()
            .WithColumn(nameof(IyzicoPaymentRefund.CustomerId)).AsInt32()
            .WithColumn(nameof(IyzicoPaymentRefund.PaymentTransactionId)).AsString(50).NotNullable()
            .WithColumn(nameof(IyzicoPaymentRefund.OrderId)).AsInt32()
            .WithColumn(nameof(IyzicoPaymentRefund.PaymentId)).AsString(50).NotNullable()
            .WithColumn(nameof(IyzicoPaymentRefund.Amount)).AsDecimal().NotNullable()
            .WithColumn(nameof(IyzicoPaymentRefund.CreatedOnUtc)).AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentDateTime);
    }
}
