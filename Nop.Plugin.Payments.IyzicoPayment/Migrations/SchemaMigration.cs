using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Nop.Plugin.Payments.IyzicoPayment.Domains;

namespace Nop.Plugin.Payments.IyzicoPayment.Migrations;

/// <summary>
/// Creates the plugin's tables at installation; the item table after the pay table it refers to.
/// </summary>
[NopMigration("2023/01/15 12:00:00", "IyzicoPayment schema", MigrationProcessType.Installation)]
public class SchemaMigration : FluentMigrator.AutoReversingMigration
{
    public override void Up()
    {
        Create.TableFor<IyzicoPaymentPay>();
        Create.TableFor<IyzicoPaymentItem>();
        Create.TableFor<IyzicoPaymentRefund>();
    }
}
