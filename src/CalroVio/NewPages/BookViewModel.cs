/*
 * Immutable display data for one book: ISBN.Parse turns the two ISBN strings into ISBN values at
 * construction, and the price is formatted once into two display strings.
 */
namespace CalroVio.NewPages;

public class BookViewModel
{
    public string ImageUrl { get; }
    public string Title { get; }
    public ISBN ISBN13 { get; }
    public ISBN ISBN10 { get; }
    public string Price { get; }
    public string YouEarnText { get; }

    public BookViewModel(string imageUrl, string title, string isbn13, string isbn10, double price)
    {
        ImageUrl = imageUrl;
        Title = title;
        ISBN13 = ISBN.Parse(isbn13);
        ISBN10 = ISBN.Parse(isbn10);
        // A price of 12.5 gives "$12.50" and "You earn $12.50"; the decimal separator follows the
        // current culture.
        Price = $"${price:0.00}";
        YouEarnText = $"You earn ${price:0.00}";
    }
}
