/*
 * Integer id and name for one category option.
 */
namespace Nop.Plugin.Payments.PaymentIyzico.Models.Iyzico;

public class CategoryOption
{
    public int Id { get; set; }
    public string Name { get; set; }
}
