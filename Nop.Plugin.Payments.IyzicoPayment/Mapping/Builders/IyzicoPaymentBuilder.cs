/*
 * Defines the database table for payment records, one column per property of the payment entity,
 * with the column names taken from the property names.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Payments.IyzicoPayment.Domains;

namespace Nop.Plugin.Payments.IyzicoPayment.Mapping.Builders;

public class IyzicoPaymentBuilder : NopEntityBuilder<IyzicoPaymentPay>
{
    /// <summary>
    /// Id is an identity primary key. BasketId is required, indexed and limited to 50 characters.
    /// The request, response, payment info and refund columns use maximum length for large text.
    /// CreatedOnUtc is required, and the database fills it with its current time when no value is
    /// supplied.
    /// </summary>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(IyzicoPaymentPay.Id)).AsInt32().Identity().PrimaryKey()
            .WithColumn(nameof(IyzicoPaymentPay.CustomerId)).AsInt32()
            .WithColumn(nameof(IyzicoPaymentPay.BasketId)).AsString(50).NotNullable().Indexed()
            .WithColumn(nameof(IyzicoPaymentPay.PaymentId)).AsString(50).Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.Email)).AsString().Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.StatusId)).AsString(50).Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.PaymentInfo)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.RefundRequest)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.BankErrorMessage)).AsString().Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.BankRequest)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.BankResponse)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.Price)).AsDecimal().Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.PaidPrice)).AsDecimal().Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.NumberOfInstallment)).AsInt32().Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.OrderNumber)).AsGuid().Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.PaidDate)).AsDateTime().Nullable()
            .WithColumn(nameof(IyzicoPaymentPay.CreatedOnUtc)).AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentDateTime);
    }
}
