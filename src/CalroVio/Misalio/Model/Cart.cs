/*
 * Holds the books the user means to sell and keeps them across restarts. Cart loads its list from
 * Cfg.CartItemsJson when built and writes the whole list back after each change. Items are
 * immutable, so a new condition or edition replaces the item whose ISBN matches. CartUtils prices
 * items through the book info service, one lookup per item, and sums quantities and prices over
 * the cart.
 */
using System.Text.Json;
using Misalio.Core.Models;
using Misalio.Core.Services;

namespace Misalio.Core.Models
{
    /// <summary>
    /// Saved carts store these members as numbers, and the cart page uses them as picker indexes,
    /// so reordering or inserting members changes what stored carts and pickers mean.
    /// </summary>
    public enum ConditionTypes
    {
        LikeNew,
        VeryGood,
        Good,
        Acceptable,
    }

    public enum EditionTypes
    {
        Paperback,
        US,
        International,
        Instructor,
    }
}

namespace Misalio.Model
{
    public class CartItem2
    {
        public CartItem2(string isbn13, int quantity, ConditionTypes condition, EditionTypes edition, bool isFirstBook)
        {
            ISBN13 = isbn13;
            Quantity = quantity;
            Condition = condition;
            Edition = edition;
            FirstInCart = isFirstBook;
        }

        public string ISBN13 { get; }
        public int Quantity { get; }
        public ConditionTypes Condition { get; }
        public EditionTypes Edition { get; }
        public bool FirstInCart { get; }
    }

    public interface ICart
    {
        IReadOnlyList<CartItem2> Items { get; }

        bool Contains(string isbn13);

        void Add(CartItem2 item);

        /// <summary>Puts the item in place of the item with the same ISBN.</summary>
        void Replace(CartItem2 item);

        void Remove(string isbn13);

        void Clear();
    }

    /// <summary>The cart, kept in <see cref="Cfg.CartItemsJson"/> between starts.</summary>
    public class Cart : ICart
    {
        readonly Cfg _cfg;
        readonly List<CartItem2> _items;

        public Cart(Cfg cfg)
        {
            _cfg = cfg;
            // With no saved JSON the cart starts empty; malformed JSON throws from here.
            _items = cfg.CartItemsJson is { } json
                ? JsonSerializer.Deserialize<List<Saved>>(json)!.Select(it => new CartItem2(it.ISBN13, it.Quantity, it.Condition, it.Edition, it.FirstInCart)).ToList()
                : new();
        }

        public IReadOnlyList<CartItem2> Items => _items;

        public bool Contains(string isbn13) => _items.Any(it => it.ISBN13 == isbn13);

        public void Add(CartItem2 item)
        {
            // A second item with the same ISBN is not rejected; Replace then changes only the
            // first, and Remove drops both.
            _items.Add(item);
            Save();
        }

        public void Replace(CartItem2 item)
        {
            // The ISBN must already be in the cart: FindIndex returns -1 otherwise, and the
            // indexer throws ArgumentOutOfRangeException.
            _items[_items.FindIndex(it => it.ISBN13 == item.ISBN13)] = item;
            Save();
        }

        public void Remove(string isbn13)
        {
            _items.RemoveAll(it => it.ISBN13 == isbn13);
            Save();
        }

        public void Clear()
        {
            _items.Clear();
            Save();
        }

        /// <summary>
        /// The list is written with default options, so the enums in Saved are stored as numbers.
        /// </summary>
        void Save() => _cfg.CartItemsJson = JsonSerializer.Serialize(_items.Select(it => new Saved(it.ISBN13, it.Quantity, it.Condition, it.Edition, it.FirstInCart)));

        record Saved(string ISBN13, int Quantity, ConditionTypes Condition, EditionTypes Edition, bool FirstInCart);
    }

    public static class CartUtils
    {
        public static int GetTotalQuantity(this ICart cart) => cart.Items.Sum(it => it.Quantity);

        /// <summary>What the service pays for the item: the book's price for its condition and edition, times the quantity.</summary>
        public static async Task<(double price, string? error)> GetPriceAsync2(CartItem2 item, IBookInfoService bookInfoService)
        {
            var desc = await bookInfoService.GetBookDescriptionAsync(item.ISBN13, item.FirstInCart);
            // On a lookup error the price is 0, and the message is returned for display.
            if (desc.ErrorOrNull != null)
                return (0, desc.ErrorOrNull);
            // Example: an offer of 4.50 for the item's condition and edition with quantity 2 gives
            // 9.00; with no matching offer the price is 0 and there is no error.
            return (desc.GetPrice(item.Condition, item.Edition) * item.Quantity, null);
        }

        /// <summary>The sum of the prices of the items that have one.</summary>
        public static async Task<double> GetTotalOffer(this ICart cart, IBookInfoService bookInfoService)
        {
            double total = 0;
            // Items are copied first and priced one after another; an item whose lookup failed
            // adds 0 to the total.
            foreach (var item in cart.Items.ToList())
                total += (await GetPriceAsync2(item, bookInfoService)).price;
            return total;
        }
    }
}
