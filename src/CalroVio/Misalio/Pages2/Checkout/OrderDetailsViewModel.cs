/*
 * Lists each cart book with its image, title, both ISBNs, condition, edition, quantity and price,
 * fetching them one book after another, then totals the rows. A price lookup error is dropped,
 * leaving that row at 0.
 */
using System.Collections.ObjectModel;
using Misalio.Core.Services;
using Misalio.Model;
using Utils;

namespace Misalio.Pages2.Checkout;

/// <summary>The books of the order with what the service pays for each.</summary>
class OrderDetailsViewModel : DefaultBaseViewModel
{
    string _total = "";

    public Action Close { get; }

    public ObservableCollection<OrderDetailsItemViewModel> Items { get; } = new();

    public string Total { get => _total; private set => Setter(ref _total, value); }

    public OrderDetailsViewModel(Action close, ICart cart, IBookInfoService bookInfoService)
    {
        Close = close;
        Tasks.AsyncVoid(async () =>
        {
            Loading = true;
            try
            {
                foreach (var item in cart.Items.ToList())
                {
                    var desc = await bookInfoService.GetBookDescriptionAsync(item.ISBN13, item.FirstInCart);
                    // After a successful lookup above, the description is stored, so this second
                    // lookup reads it back from storage.
                    var (price, _) = await CartUtils.GetPriceAsync2(item, bookInfoService);
                    Items.Add(new OrderDetailsItemViewModel(desc.ImageUrl, desc.Title, item.ISBN13, desc.ISBN10, item.Condition, item.Edition, item.Quantity, price));
                }
                // Sums each row's CostTotal, so the total matches the rows shown.
                Total = $"Total: ${Items.Sum(it => it.CostTotal):0.00}";
            }
            finally
            {
                Loading = false;
            }
        });
    }
}
