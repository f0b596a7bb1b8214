/*
 * Installation migration that creates the plugin's payment, item and refund tables.
 */
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Nop.Plugin.Payments.PaymentIyzico.Domains;

namespace Nop.Plugin.Payments.PaymentIyzico.Migrations;

[NopMigration("2023/03/27 10:02:04", "PaymentIyzico schema", MigrationProcessType.Installation)]
public class SchemaMigration : FluentMigrator.AutoReversingMigration
{
    /// <summary>
    /// AutoReversingMigration derives Down from Up, so a rollback drops these tables.
    /// </summary>
    public override void Up()
    {
        Create.TableFor<PaymentIyzicoPay>();
        Create.TableFor<PaymentIyzicoItem>();
        Create.TableFor<PaymentIyzicoRefund>();
    }
}
