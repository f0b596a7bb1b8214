/*
 * Defines the database table for payment line items, where each row points to one payment row
 * through IyzicoPaymentPayId, and deleting that payment row also deletes its items by cascade.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Payments.IyzicoPayment.Domains;

namespace Nop.Plugin.Payments.IyzicoPayment.Mapping.Builders;

/// <summary>
/// Line items of a payment; each row belongs to exactly one IyzicoPaymentPay.
/// </summary>
public class IyzicoPaymentItemBuilder : NopEntityBuilder<IyzicoPaymentItem>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // The foreign key names the parent table "IyzicoPaymentPay" and its "Id" column as literal
        // strings, so renaming either means changing them here too; ProductId and Type are
        // required, while the transaction id and prices may be null.
        table
            .WithColumn(nameof(IyzicoPaymentItem.Id)).AsInt32().Identity().PrimaryKey()
            .WithColumn(nameof(IyzicoPaymentItem.IyzicoPaymentPayId)).AsInt32().ForeignKey("FK_IyzicoPaymentPay_IyzicoPaymentItem_IyzicoPaymentPayId", "IyzicoPaymentPay", "Id").OnDelete(System.Data.Rule.Cascade)
            .WithColumn(nameof(IyzicoPaymentItem.PaymentTransactionId)).AsString(50).Nullable()
            .WithColumn(nameof(IyzicoPaymentItem.ProductId)).AsInt32()
            .WithColumn(nameof(IyzicoPaymentItem.Price)).AsDecimal().Nullable()
            .WithColumn(nameof(IyzicoPaymentItem.PaidPrice)).AsDecimal().Nullable()
            .WithColumn(nameof(IyzicoPaymentItem.Type)).AsString(50).NotNullable()
            .WithColumn(nameof(IyzicoPaymentItem.CreatedOnUtc)).AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentDateTime);
    }
}
