// Stand-in for the nopCommerce host: the entities and settings the plug-ins and the example host use.
// Each entity is a table of the host database, created from this class at start.
using System;
using System.Collections.Generic;
using LinqToDB.Mapping;
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Catalog
{
    /// <summary>
    /// These entity and settings classes keep only the properties the plug-ins and the example host
    /// use, far fewer than the nopCommerce classes of the same names. Each enum-typed property
    /// marked NotColumn reads and writes an int Id column, and that int is what the table stores.
    /// </summary>
    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public bool IsShipEnabled { get; set; }
    }

    public class Category : BaseEntity
    {
        public string Name { get; set; }
    }

    public class ProductCategory : BaseEntity
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public int? CountryId { get; set; }
        public int? StateProvinceId { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string ZipPostalCode { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    /// <summary>One setting value: Name is "type.property" in lower case, StoreId 0 is for all stores.</summary>
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    /// <summary>
    /// Unlike nopCommerce, which keeps a customer's applied coupon codes as generic attributes,
    /// this stub stores them in the DiscountCouponCodes column of the customer row.
    /// </summary>
    public class Customer : BaseEntity
    {
        public Guid CustomerGuid { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string VatNumber { get; set; }
        public bool IsAdmin { get; set; }
        public string LastIpAddress { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? LastLoginDateUtc { get; set; }
        public int? BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
        public string SelectedPaymentMethodSystemName { get; set; }
        /// <summary>Coupon codes the customer has applied, comma separated.</summary>
        public string DiscountCouponCodes { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Currency : BaseEntity
    {
        public string Name { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>Units of this currency for one unit of the primary currency (the primary has 1).</summary>
        public decimal Rate { get; set; }
        public bool Published { get; set; }
    }

    public class Country : BaseEntity
    {
        public string Name { get; set; }
        public string TwoLetterIsoCode { get; set; }
    }

    public class StateProvince : BaseEntity
    {
        public int CountryId { get; set; }
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Discounts
{
    public class Discount : BaseEntity
    {
        public string Name { get; set; }
        public string CouponCode { get; set; }
    }

    public class DiscountUsageHistory : BaseEntity
    {
        public int DiscountId { get; set; }
        public int OrderId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public string UniqueSeoCode { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }

    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    public enum LogLevel
    {
        Debug = 10,
        Information = 20,
        Warning = 30,
        Error = 40,
        Fatal = 50
    }

    public class Log : BaseEntity
    {
        public int LogLevelId { get; set; }
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public int? CustomerId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    public enum QueuedEmailPriority
    {
        Low = 0,
        High = 5
    }

    public class QueuedEmail : BaseEntity
    {
        public int PriorityId { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public int EmailAccountId { get; set; }

        [NotColumn]
        public QueuedEmailPriority Priority { get => (QueuedEmailPriority)PriorityId; set => PriorityId = (int)value; }
    }

    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }

    public class EmailAccountSettings : ISettings
    {
        public int DefaultEmailAccountId { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public enum OrderStatus
    {
        Pending = 10,
        Processing = 20,
        Complete = 30,
        Cancelled = 40
    }

    public enum ShoppingCartType
    {
        ShoppingCart = 1,
        Wishlist = 2
    }

    public class Order : BaseEntity
    {
        public Guid OrderGuid { get; set; }
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public int OrderStatusId { get; set; }
        public int PaymentStatusId { get; set; }
        public decimal OrderSubtotalInclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeInclTax { get; set; }
        public decimal OrderTotal { get; set; }
        public string CustomerCurrencyCode { get; set; }
        public decimal RefundedAmount { get; set; }
        public string AuthorizationTransactionId { get; set; }
        public string AuthorizationTransactionCode { get; set; }
        public string AuthorizationTransactionResult { get; set; }
        public string CaptureTransactionId { get; set; }
        public string CardType { get; set; }
        public string CardName { get; set; }
        public string CardNumber { get; set; }
        public string MaskedCreditCardNumber { get; set; }
        public string CardCvv2 { get; set; }
        public string CardExpirationMonth { get; set; }
        public string CardExpirationYear { get; set; }
        public bool AllowStoringCreditCardNumber { get; set; }
        public DateTime? PaidDateUtc { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOnUtc { get; set; }

        [NotColumn]
        public OrderStatus OrderStatus { get => (OrderStatus)OrderStatusId; set => OrderStatusId = (int)value; }

        [NotColumn]
        public Payments.PaymentStatus PaymentStatus { get => (Payments.PaymentStatus)PaymentStatusId; set => PaymentStatusId = (int)value; }
    }

    public class OrderItem : BaseEntity
    {
        public Guid OrderItemGuid { get; set; }
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPriceInclTax { get; set; }
        public decimal PriceInclTax { get; set; }
        public decimal DiscountAmountInclTax { get; set; }
    }

    public class OrderNote : BaseEntity
    {
        public int OrderId { get; set; }
        public string Note { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ShoppingCartItem : BaseEntity
    {
        public int StoreId { get; set; }
        public int ShoppingCartTypeId { get; set; }
        public int CustomerId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public DateTime CreatedOnUtc { get; set; }

        [NotColumn]
        public ShoppingCartType ShoppingCartType { get => (ShoppingCartType)ShoppingCartTypeId; set => ShoppingCartTypeId = (int)value; }
    }

    public class OrderSettings : ISettings
    {
        public bool OnePageCheckoutEnabled { get; set; }
    }
}

namespace Nop.Core.Domain.Payments
{
    public enum PaymentStatus
    {
        Pending = 10,
        Authorized = 20,
        Paid = 30,
        PartiallyRefunded = 35,
        Refunded = 40,
        Voided = 50
    }

    public class PaymentSettings : ISettings
    {
        public List<string> ActivePaymentMethodSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
