// Stand-in for the nopCommerce host: shopping cart, totals, orders and order processing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Messages;
using Nop.Services.Payments;

namespace Nop.Services.Orders
{
    public interface IShoppingCartService
    {
        Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0);
        Task AddToCartAsync(Customer customer, int productId, ShoppingCartType shoppingCartType, int storeId, int quantity);
        Task ClearShoppingCartAsync(Customer customer, int storeId);
    }

    public class ShoppingCartService : IShoppingCartService
    {
        private readonly IRepository<ShoppingCartItem> _cartRepository;

        public ShoppingCartService(IRepository<ShoppingCartItem> cartRepository) => _cartRepository = cartRepository;

        public async Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0)
        {
            var typeId = (int?)shoppingCartType;
            return await _cartRepository.Table
                .Where(i => i.CustomerId == customer.Id && (typeId == null || i.ShoppingCartTypeId == typeId) && (storeId == 0 || i.StoreId == storeId))
                .OrderBy(i => i.Id)
                .ToListAsync();
        }

        /// <summary>Adds the quantity to the line of that product, or starts a new line.</summary>
        public async Task AddToCartAsync(Customer customer, int productId, ShoppingCartType shoppingCartType, int storeId, int quantity)
        {
            // No warnings are checked (stock, publication, quantity limits), and lines match on
            // product alone. nopCommerce's AddToCartAsync validates the item, matches on
            // attributes too and returns the warnings.
            var line = (await GetShoppingCartAsync(customer, shoppingCartType, storeId)).FirstOrDefault(i => i.ProductId == productId);
            if (line is null)
                await _cartRepository.InsertAsync(new ShoppingCartItem
                {
                    CustomerId = customer.Id,
                    ProductId = productId,
                    StoreId = storeId,
                    ShoppingCartType = shoppingCartType,
                    Quantity = quantity,
                    CreatedOnUtc = DateTime.UtcNow
                });
            else
            {
                line.Quantity += quantity;
                await _cartRepository.UpdateAsync(line);
            }
        }

        public async Task ClearShoppingCartAsync(Customer customer, int storeId)
        {
            foreach (var line in await GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, storeId))
                await _cartRepository.DeleteAsync(line);
        }
    }

    public interface IOrderTotalCalculationService
    {
        Task<decimal> GetShoppingCartSubTotalAsync(IList<ShoppingCartItem> cart);
        Task<(decimal? shoppingCartTotal, decimal discountAmount, List<Discount> appliedDiscounts, List<int> appliedGiftCardIds,
            int redeemedRewardPoints, decimal redeemedRewardPointsAmount)> GetShoppingCartTotalAsync(IList<ShoppingCartItem> cart,
            bool? useRewardPoints = null, bool usePaymentMethodAdditionalFee = true);
        Task<decimal> CalculatePaymentAdditionalFeeAsync(IList<ShoppingCartItem> cart, decimal fee, bool usePercentage);
    }

    /// <summary>Cart total = lines (final price x quantity) plus, when asked, the selected payment method's fee.</summary>
    public class OrderTotalCalculationService : IOrderTotalCalculationService
    {
        private readonly IProductService _productService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly ICustomerService _customerService;
        private readonly IServiceProvider _serviceProvider;

        public OrderTotalCalculationService(IProductService productService, IPriceCalculationService priceCalculationService,
            ICustomerService customerService, IServiceProvider serviceProvider)
        {
            _productService = productService;
            _priceCalculationService = priceCalculationService;
            _customerService = customerService;
            _serviceProvider = serviceProvider;
        }

        public async Task<decimal> GetShoppingCartSubTotalAsync(IList<ShoppingCartItem> cart)
        {
            decimal subTotal = 0;
            foreach (var line in cart)
            {
                var product = await _productService.GetProductByIdAsync(line.ProductId);
                var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, null, null);
                subTotal += finalPrice * line.Quantity;
            }
            return subTotal;
        }

        public async Task<(decimal? shoppingCartTotal, decimal discountAmount, List<Discount> appliedDiscounts, List<int> appliedGiftCardIds,
            int redeemedRewardPoints, decimal redeemedRewardPointsAmount)> GetShoppingCartTotalAsync(IList<ShoppingCartItem> cart,
            bool? useRewardPoints = null, bool usePaymentMethodAdditionalFee = true)
        {
            // Tax, shipping, discounts, gift cards and reward points are not applied, so the
            // discount, gift card and reward point parts of the result are always zero or empty,
            // and useRewardPoints is ignored. nopCommerce's total calculation applies all of
            // these.
            var total = await GetShoppingCartSubTotalAsync(cart);
            if (usePaymentMethodAdditionalFee && cart.Any())
            {
                var customer = await _customerService.GetCustomerByIdAsync(cart[0].CustomerId);
                var method = await _serviceProvider.GetRequiredService<IPaymentPluginManager>()
                    .LoadPluginBySystemNameAsync(customer?.SelectedPaymentMethodSystemName);
                if (method is not null)
                    total += await method.GetAdditionalHandlingFeeAsync(cart);
            }
            return (await _priceCalculationService.RoundPriceAsync(total), 0, new List<Discount>(), new List<int>(), 0, 0);
        }

        public async Task<decimal> CalculatePaymentAdditionalFeeAsync(IList<ShoppingCartItem> cart, decimal fee, bool usePercentage)
        {
            var result = usePercentage ? await GetShoppingCartSubTotalAsync(cart) * fee / 100 : fee;
            return await _priceCalculationService.RoundPriceAsync(result);
        }
    }

    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<Order> GetOrderByGuidAsync(Guid orderGuid);
        Task<IList<Order>> SearchOrdersAsync();
        Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);
        Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId);
        Task InsertOrderAsync(Order order);
        Task InsertOrderItemAsync(OrderItem orderItem);
        Task InsertOrderNoteAsync(OrderNote orderNote);
        Task UpdateOrderAsync(Order order);
        Task DeleteOrderAsync(Order order);
    }

    public class OrderService : IOrderService
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<OrderNote> _orderNoteRepository;

        public OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository, IRepository<OrderNote> orderNoteRepository)
        {
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _orderNoteRepository = orderNoteRepository;
        }

        public async Task<Order> GetOrderByIdAsync(int orderId) => await _orderRepository.GetByIdAsync(orderId);

        public async Task<Order> GetOrderByGuidAsync(Guid orderGuid) => await _orderRepository.Table.FirstOrDefaultAsync(o => o.OrderGuid == orderGuid);

        /// <summary>
        /// No filters or paging are taken, and every order not marked deleted is returned, newest
        /// first. nopCommerce's SearchOrdersAsync filters by store, customer, status and dates and
        /// returns a paged list.
        /// </summary>
        public async Task<IList<Order>> SearchOrdersAsync() =>
            await _orderRepository.Table.Where(o => !o.Deleted).OrderByDescending(o => o.Id).ToListAsync();

        public async Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) =>
            await _orderItemRepository.Table.Where(i => i.OrderId == orderId).OrderBy(i => i.Id).ToListAsync();

        public async Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId) =>
            await _orderNoteRepository.Table.Where(n => n.OrderId == orderId).OrderBy(n => n.Id).ToListAsync();

        public async Task InsertOrderAsync(Order order) => await _orderRepository.InsertAsync(order);

        public async Task InsertOrderItemAsync(OrderItem orderItem) => await _orderItemRepository.InsertAsync(orderItem);

        public async Task InsertOrderNoteAsync(OrderNote orderNote) => await _orderNoteRepository.InsertAsync(orderNote);

        public async Task UpdateOrderAsync(Order order) => await _orderRepository.UpdateAsync(order);

        /// <summary>Marks the order deleted; it stays findable by id and GUID, and leaves the order list.</summary>
        public async Task DeleteOrderAsync(Order order)
        {
            order.Deleted = true;
            await UpdateOrderAsync(order);
        }
    }

    public class PlaceOrderResult
    {
        public IList<string> Errors { get; } = new List<string>();
        public Order PlacedOrder { get; set; }
        public bool Success => !Errors.Any();
    }

    public interface IOrderProcessingService
    {
        Task<PlaceOrderResult> PlaceOrderAsync(ProcessPaymentRequest processPaymentRequest);
        Task ReOrderAsync(Order order);
        Task CancelOrderAsync(Order order, bool notifyCustomer);
    }

    public class OrderProcessingService : IOrderProcessingService
    {
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly IOrderService _orderService;
        private readonly IProductService _productService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly ICustomerService _customerService;
        private readonly IDiscountService _discountService;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IWorkflowMessageService _workflowMessageService;
        private readonly IWorkContext _workContext;

        public OrderProcessingService(IShoppingCartService shoppingCartService, IOrderTotalCalculationService orderTotalCalculationService,
            IOrderService orderService, IProductService productService, IPriceCalculationService priceCalculationService,
            ICustomerService customerService, IDiscountService discountService,
            IPaymentPluginManager paymentPluginManager, IWorkflowMessageService workflowMessageService, IWorkContext workContext)
        {
            _shoppingCartService = shoppingCartService;
            _orderTotalCalculationService = orderTotalCalculationService;
            _orderService = orderService;
            _productService = productService;
            _priceCalculationService = priceCalculationService;
            _customerService = customerService;
            _discountService = discountService;
            _paymentPluginManager = paymentPluginManager;
            _workflowMessageService = workflowMessageService;
            _workContext = workContext;
        }

        /// <summary>
        /// Charges the cart through the request's payment method and, when that succeeds, stores the
        /// order with its items, records the applied coupons' usage and empties the cart.
        /// </summary>
        public async Task<PlaceOrderResult> PlaceOrderAsync(ProcessPaymentRequest processPaymentRequest)
        {
            var result = new PlaceOrderResult();
            var customer = await _customerService.GetCustomerByIdAsync(processPaymentRequest.CustomerId);
            var cart = await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, processPaymentRequest.StoreId);
            var method = await _paymentPluginManager.LoadPluginBySystemNameAsync(processPaymentRequest.PaymentMethodSystemName);
            if (!cart.Any())
                result.Errors.Add("Your cart is empty");
            if (method is null)
                result.Errors.Add("Payment method couldn't be loaded");
            if (!result.Success)
                return result;

            // The charged total is the subtotal plus the payment fee only. nopCommerce also
            // validates the cart and applies tax, shipping and discounts before charging.
            var subTotal = await _orderTotalCalculationService.GetShoppingCartSubTotalAsync(cart);
            var fee = await method.GetAdditionalHandlingFeeAsync(cart);
            processPaymentRequest.OrderTotal = subTotal + fee;

            var paymentResult = await method.ProcessPaymentAsync(processPaymentRequest) ?? new ProcessPaymentResult();
            foreach (var error in paymentResult.Errors)
                result.Errors.Add(error);
            if (!result.Success)
                return result;

            var storeCard = paymentResult.AllowStoringCreditCardNumber;
            var number = processPaymentRequest.CreditCardNumber ?? string.Empty;
            // The order stays Pending even when paid. In nopCommerce a paid or authorized pending
            // order moves on to Processing.
            var order = new Order
            {
                OrderGuid = processPaymentRequest.OrderGuid,
                StoreId = processPaymentRequest.StoreId,
                CustomerId = customer.Id,
                PaymentMethodSystemName = processPaymentRequest.PaymentMethodSystemName,
                OrderStatus = OrderStatus.Pending,
                PaymentStatus = paymentResult.NewPaymentStatus,
                OrderSubtotalInclTax = subTotal,
                PaymentMethodAdditionalFeeInclTax = fee,
                OrderTotal = processPaymentRequest.OrderTotal,
                CustomerCurrencyCode = (await _workContext.GetWorkingCurrencyAsync()).CurrencyCode,
                AuthorizationTransactionId = paymentResult.AuthorizationTransactionId,
                AllowStoringCreditCardNumber = storeCard,
                CardType = storeCard ? processPaymentRequest.CreditCardType : string.Empty,
                CardName = storeCard ? processPaymentRequest.CreditCardName : string.Empty,
                CardNumber = storeCard ? number : string.Empty,
                MaskedCreditCardNumber = number.Length > 4 ? new string('*', number.Length - 4) + number[^4..] : string.Empty,
                CardCvv2 = storeCard ? processPaymentRequest.CreditCardCvv2 : string.Empty,
                CardExpirationMonth = storeCard ? $"{processPaymentRequest.CreditCardExpireMonth}" : string.Empty,
                CardExpirationYear = storeCard ? $"{processPaymentRequest.CreditCardExpireYear}" : string.Empty,
                PaidDateUtc = paymentResult.NewPaymentStatus == PaymentStatus.Paid ? DateTime.UtcNow : null,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _orderService.InsertOrderAsync(order);

            foreach (var line in cart)
            {
                var product = await _productService.GetProductByIdAsync(line.ProductId);
                var (_, finalPrice, _, _) = await _priceCalculationService.GetFinalPriceAsync(product, customer, null);
                await _orderService.InsertOrderItemAsync(new OrderItem
                {
                    OrderItemGuid = Guid.NewGuid(),
                    OrderId = order.Id,
                    ProductId = line.ProductId,
                    Quantity = line.Quantity,
                    UnitPriceInclTax = finalPrice,
                    PriceInclTax = finalPrice * line.Quantity
                });
            }

            foreach (var code in await _customerService.ParseAppliedDiscountCouponCodesAsync(customer))
                if (await _discountService.GetDiscountByCouponCodeAsync(code) is { } discount)
                    await _discountService.InsertDiscountUsageHistoryAsync(new DiscountUsageHistory
                    {
                        DiscountId = discount.Id, OrderId = order.Id, CreatedOnUtc = DateTime.UtcNow
                    });
            await _customerService.RemoveDiscountCouponCodesAsync(customer);
            // Stock is not adjusted and no order-placed or order-paid e-mails are queued.
            // nopCommerce lowers inventory and notifies the customer and the store owner when an
            // order is placed.
            await _shoppingCartService.ClearShoppingCartAsync(customer, processPaymentRequest.StoreId);
            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id, Note = "Order placed", CreatedOnUtc = DateTime.UtcNow
            });

            result.PlacedOrder = order;
            return result;
        }

        /// <summary>Puts the order's items back into its customer's cart.</summary>
        public async Task ReOrderAsync(Order order)
        {
            var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            foreach (var item in await _orderService.GetOrderItemsAsync(order.Id))
                await _shoppingCartService.AddToCartAsync(customer, item.ProductId, ShoppingCartType.ShoppingCart, order.StoreId, item.Quantity);
        }

        public async Task CancelOrderAsync(Order order, bool notifyCustomer)
        {
            // Cancelling is not checked against the order's state, and stock is not returned.
            // nopCommerce throws when the order cannot be cancelled and restocks its items.
            order.OrderStatus = OrderStatus.Cancelled;
            await _orderService.UpdateOrderAsync(order);
            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id, Note = "Order has been cancelled", CreatedOnUtc = DateTime.UtcNow
            });
            if (notifyCustomer)
                await _workflowMessageService.SendOrderCancelledCustomerNotificationAsync(order, (await _workContext.GetWorkingLanguageAsync()).Id);
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public const string AccessAdminPanel = "AccessAdminPanel";
        public const string ManagePaymentMethods = "ManagePaymentMethods";
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permissionSystemName);
    }

    /// <summary>Only an administrator is granted a permission.</summary>
    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext _workContext;

        public PermissionService(IWorkContext workContext) => _workContext = workContext;

        /// <summary>
        /// permissionSystemName is not consulted. nopCommerce looks the permission up in the
        /// customer's roles.
        /// </summary>
        public async Task<bool> AuthorizeAsync(string permissionSystemName) =>
            (await _workContext.GetCurrentCustomerAsync())?.IsAdmin == true;
    }
}
