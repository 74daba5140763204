/*
 * Fetches one book's description from the web API by ISBN, escaping the ISBN into the query, and
 * turns the API's server errors into the service's own exception carrying that ISBN.
 */
using Misalio.Core.Interfaces;
using Misalio.Core.Services;

namespace Misalio.Misalio.Model.Requests
{
    /// <summary>Books and their prices from the Misalio web API.</summary>
    public class MisalioApiService : IMisalioApiService
    {
        public async Task<BookDescription> GetBookAsync(string isbn, bool firstBook)
        {
            try
            {
                return await MisalioApi.Send<BookDescription>(HttpMethod.Get, $"/api/book?isbn={Uri.EscapeDataString(isbn)}&first={firstBook}");
            }
            catch (MisalioApi.ServerException e)
            {
                throw new MisalioServiceException(isbn, e.Message);
            }
        }
    }
}
