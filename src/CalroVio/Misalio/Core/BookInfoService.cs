/*
 * Fetches book descriptions with their buy-back offers from the API service and stores each
 * successful one in storage as JSON. GetBookDescriptionAsync reads storage first and calls
 * SearchAsync only on a miss, so a stored description is reused from then on; nothing here removes
 * or refreshes an entry. Failures of the two handled kinds come back as a description with
 * ErrorOrNull set, not as an exception, and such descriptions are never stored.
 */
using System.Text.Json;
using Misalio.Core.Services;
using Misalio.Core.Interfaces;
using Misalio.Core.Models;
using Services;
using Utils;

namespace Misalio.Core.Services
{
    public class BookOffer
    {
        public ConditionTypes Condition { get; set; }
        public EditionTypes Edition { get; set; }
        public double Price { get; set; }
    }

    public class BookDescription
    {
        public string ISBN13 { get; set; } = "";
        public string ISBN10 { get; set; } = "";
        public string Title { get; set; } = "";
        public string ImageUrl { get; set; } = "";
        public List<BookOffer> Offers { get; set; } = new();

        /// <summary>Why the book could not be found, or null.</summary>
        public string? ErrorOrNull { get; set; }

        /// <summary>
        /// The first offer matching both condition and edition wins; with no match the price is 0.
        /// </summary>
        public double GetPrice(ConditionTypes condition, EditionTypes edition) =>
            Offers.FirstOrDefault(it => it.Condition == condition && it.Edition == edition)?.Price ?? 0;
    }

    public interface IBookInfoService
    {
        /// <summary>Looks up a book by its ISBN-10 or ISBN-13.</summary>
        Task<BookDescription> SearchAsync(string isbn, bool firstBook);

        Task<BookDescription> GetBookDescriptionAsync(string isbn13, bool firstInCart);
    }

    /// <summary>Book descriptions from the service, kept in storage so that the cart shows them again.</summary>
    public class BookInfoService : IBookInfoService
    {
        readonly IMisalioApiService _api;
        readonly IStorage _storage;

        public BookInfoService(IMisalioApiService api, IStorage storage)
        {
            _api = api;
            _storage = storage;
        }

        public async Task<BookDescription> SearchAsync(string isbn, bool firstBook)
        {
            try
            {
                var desc = await _api.GetBookAsync(isbn, firstBook);
                // The key uses the ISBN-13 the service returned, not the isbn passed in, so a
                // search by ISBN-10 is later found by GetBookDescriptionAsync under its ISBN-13.
                _storage.SaveString(Key(desc.ISBN13, firstBook), JsonSerializer.Serialize(desc));
                return desc;
            }
            catch (Exception e) when (e.IsNoInternetConnection())
            {
                // This case is tried before the service exception; any other exception type
                // propagates to the caller.
                return new BookDescription { ErrorOrNull = StringExtensions.NoInternetConnection };
            }
            catch (MisalioServiceException e)
            {
                return new BookDescription { ErrorOrNull = e.Message };
            }
        }

        public async Task<BookDescription> GetBookDescriptionAsync(string isbn13, bool firstInCart)
        {
            // firstInCart is part of the key, so the same book is stored separately for each flag
            // value.
            if (_storage.LoadString(Key(isbn13, firstInCart), null) is { } json)
                return JsonSerializer.Deserialize<BookDescription>(json)!;
            return await SearchAsync(isbn13, firstInCart);
        }

        /// <summary>
        /// Example: ISBN-13 9780306406157 with true gives "BookInfo.9780306406157.True", since a
        /// bool formats as True or False.
        /// </summary>
        static string Key(string isbn13, bool first) => $"BookInfo.{isbn13}.{first}";
    }
}

namespace Misalio.Core.Interfaces
{
    public interface IMisalioApiService
    {
        /// <summary>The book and the prices the service pays for it; throws <see cref="MisalioServiceException"/> when the service refuses.</summary>
        Task<BookDescription> GetBookAsync(string isbn, bool firstBook);
    }
}
