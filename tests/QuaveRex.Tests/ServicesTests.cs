/*
 * Tests the app's services and view models, most of them against the server that the collection
 * fixture started at MISALIO_API_URL. Tests that need app data call NewStorage to get an empty
 * data folder. A second Storage made later reads that same folder, as a restarted app would. When
 * a test points MISALIO_API_URL elsewhere, it restores the old value in a finally block so that
 * later tests reach the fixture's server. Two book services, one failing and one holding its
 * replies, drive the view models without the server.
 */
using Misalio;
using Misalio.Core.Models;
using Misalio.Core.Services;
using Misalio.Misalio.Model.Requests;
using Misalio.Model;
using Utils;

namespace QuaveRex.Tests;

[Collection("Device")]
public class ServicesTests
{
    static AK.Droid.Storage NewStorage()
    {
        ServerFixture.NewInstall();
        _ = new Android.App.Application();
        return new AK.Droid.Storage();
    }

    /// <summary>
    /// The expected results follow the ISBN check rules. For 9780306406157, the first twelve digits
    /// weighted 1,3,1,3… sum to 93, and 10 − 3 = 7 is the last digit. For 080442957X, weights 10
    /// down to 1 give 199, plus 10 for X, which makes 209, a multiple of 11.
    /// </summary>
    [Theory]
    [InlineData("9780306406157", true)]
    [InlineData("0306406152", true)]
    [InlineData("080442957X", true)]
    [InlineData("9780306406158", false)]
    [InlineData("0306406153", false)]
    [InlineData("978030640615", false)]
    [InlineData("97803064061X7", false)]
    public void IsbnCheckDigits(string isbn, bool valid)
    {
        Assert.Equal(valid, isbn.IsISBN());
    }

    [Fact]
    public void CartIsKeptThroughCfgForTheNextStart()
    {
        var cart = new Cart(new Cfg(NewStorage()));
        cart.Add(new CartItem2("9780306406157", 1, ConditionTypes.VeryGood, EditionTypes.International, isFirstBook: true));

        // The new Storage reads the same data folder, so the item saved through the first cart
        // must come back with every field intact.
        var item = Assert.Single(new Cart(new Cfg(new AK.Droid.Storage())).Items);
        Assert.Equal(("9780306406157", 1, ConditionTypes.VeryGood, EditionTypes.International, true),
            (item.ISBN13, item.Quantity, item.Condition, item.Edition, item.FirstInCart));
    }

    [Fact]
    public async Task PricesOfTheCartComeFromTheServer()
    {
        var bookInfo = new BookInfoService(new MisalioApiService(), NewStorage());
        var cart = new Cart(new Cfg(new AK.Droid.Storage()));
        cart.Add(new CartItem2("9780306406157", 1, ConditionTypes.Good, EditionTypes.Paperback, isFirstBook: true));
        cart.Add(new CartItem2("0131103628", 2, ConditionTypes.LikeNew, EditionTypes.International, isFirstBook: false));

        Assert.Equal((9.25, null), await CartUtils.GetPriceAsync2(cart.Items[0], bookInfo));
        // The total is 9.25 + 2 × 7.5 = 24.25, with the second item counted once per unit, and it
        // is compared to two decimals.
        Assert.Equal(9.25 + 2 * 7.5, await cart.GetTotalOffer(bookInfo), 2);
    }

    [Fact]
    public async Task RegisterSignInAndValidate()
    {
        // A fresh email on each run keeps Register from clashing with accounts already on the
        // shared server. The last line checks that a second Register with the same email fails.
        var email = $"{Guid.NewGuid():N}@example.com";
        await MisalioApi.Register(email, "secret1", null);
        var login = await MisalioApi.Login(email, "secret1");

        Assert.True(await MisalioApi.ValidateToken(login.userId, login.token));
        Assert.Equal(email, (await MisalioApi.ValidateUser(new Session(login.userId, login.token))).data.email);
        Assert.False(await MisalioApi.ValidateToken(login.userId, "wrong"));
        Assert.Equal("Wrong email or password", (await Assert.ThrowsAnyAsync<Exception>(() => MisalioApi.Login(email, "secret2"))).ExtractMessage());
        await Assert.ThrowsAnyAsync<Exception>(() => MisalioApi.Register(email, "other", null));
    }

    [Fact]
    public async Task SavedSignInIsDroppedWhenTheServerRefusesItAndKeptWhenUnreachable()
    {
        // At a free port nothing answers, so the check must keep the saved sign-in. Back on the
        // fixture's server the token "wrong" is refused, and the sign-in is dropped.
        var cfg = new Cfg(NewStorage()) { savedUserId = "u1", savedToken = "wrong" };
        var server = Environment.GetEnvironmentVariable("MISALIO_API_URL");
        Environment.SetEnvironmentVariable("MISALIO_API_URL", $"http://127.0.0.1:{(global::Device.Phone.FreePort())}");
        try
        {
            await cfg.CheckSavedToken();
            Assert.True(cfg.IsLoggedIn);
        }
        finally
        {
            Environment.SetEnvironmentVariable("MISALIO_API_URL", server);
        }

        await cfg.CheckSavedToken();
        Assert.False(cfg.IsLoggedIn);
    }

    sealed class FailingBookInfoService : IBookInfoService
    {
        public Task<BookDescription> SearchAsync(string isbn, bool firstBook) => GetBookDescriptionAsync(isbn, firstBook);

        public Task<BookDescription> GetBookDescriptionAsync(string isbn13, bool firstInCart) =>
            Task.FromException<BookDescription>(new TaskCanceledException("The request timed out"));
    }

    [Fact]
    public void FailedBookRequestEndsTheLoadingOfTheCartAndTheOrderDetails()
    {
        var cart = new Cart(new Cfg(NewStorage()));
        cart.Add(new CartItem2("9780306406157", 1, ConditionTypes.Good, EditionTypes.Paperback, isFirstBook: true));

        var orderDetails = new Misalio.Pages2.Checkout.OrderDetailsViewModel(() => { }, cart, new FailingBookInfoService());
        var cartPage = new Misalio.Pages2.CartPage2ViewModel(null!, cart, new FailingBookInfoService(), null!, null!, null!, null!, null!, null!);

        // These asserts run right after construction with nothing awaited, so both view models
        // must clear Loading as soon as they see the already failed task.
        Assert.False(orderDetails.Loading);
        Assert.Equal("", orderDetails.Total);
        Assert.False(cartPage.Loading);
    }

    /// <summary>Holds each book request until the test answers it, in any order.</summary>
    sealed class HeldBookInfoService : IBookInfoService
    {
        /// <summary>
        /// Each call adds a pending source, so a request's index is its call order and the test
        /// answers it by that index.
        /// </summary>
        public List<TaskCompletionSource<BookDescription>> Requests { get; } = new();

        public Task<BookDescription> SearchAsync(string isbn, bool firstBook) => GetBookDescriptionAsync(isbn, firstBook);

        public Task<BookDescription> GetBookDescriptionAsync(string isbn13, bool firstInCart)
        {
            Requests.Add(new TaskCompletionSource<BookDescription>());
            return Requests[^1].Task;
        }
    }

    [Fact]
    public void CartShowsThePriceAndTotalOfTheLastConditionChosenWhateverOrderTheRepliesComeIn()
    {
        // With no synchronization context, awaits resume inline inside SetResult, so the view
        // model has handled each reply before the next line runs.
        SynchronizationContext.SetSynchronizationContext(null);
        var book = new BookDescription
        {
            Title = "Programming Pearls",
            Offers = Enum.GetValues<ConditionTypes>().Select(c => new BookOffer { Condition = c, Edition = EditionTypes.Paperback, Price = 10 - (int)c }).ToList(),
        };
        var cart = new Cart(new Cfg(NewStorage()));
        cart.Add(new CartItem2("9780306406157", 1, ConditionTypes.Good, EditionTypes.Paperback, isFirstBook: true));
        var bookInfo = new HeldBookInfoService();
        var cartPage = new Misalio.Pages2.CartPage2ViewModel(null!, cart, bookInfo, null!, null!, null!, null!, null!, null!);
        // Making the page issues three requests, and all three are answered before the row is
        // read.
        for (int i = 0; i < 3; i++)
            bookInfo.Requests[i].SetResult(book);
        var row = Assert.Single(cartPage.Items);

        row.ConditionIndex = (int)ConditionTypes.LikeNew;
        row.ConditionIndex = (int)ConditionTypes.Acceptable;
        // The two changes issue requests 3 to 6, which are answered out of order. Whichever reply
        // comes last, the row and the total must show the price of the last chosen condition,
        // Acceptable.
        bookInfo.Requests[4].SetResult(book);
        bookInfo.Requests[5].SetResult(book);
        bookInfo.Requests[3].SetResult(book);
        bookInfo.Requests[6].SetResult(book);
        Assert.Equal(("$7.00", "Total: $7.00"), (row.Price, cartPage.Total));

        row.ConditionIndex = (int)ConditionTypes.VeryGood;
        bookInfo.Requests[7].SetResult(book);
        row.ConditionIndex = (int)ConditionTypes.Good;
        // Request 8 is answered after requests 9 and 10, yet it must not replace Good's price of
        // $8.00.
        bookInfo.Requests[9].SetResult(book);
        bookInfo.Requests[10].SetResult(book);
        bookInfo.Requests[8].SetResult(book);
        Assert.Equal(("$8.00", "Total: $8.00"), (row.Price, cartPage.Total));
    }

    [Fact]
    public async Task SearchGivesTheServersErrorForAnUnknownIsbnAndNoInternetWhenUnreachable()
    {
        var bookInfo = new BookInfoService(new MisalioApiService(), NewStorage());

        // The one BookInfoService is used at three addresses. The expected errors are the server's
        // not-found text, the reason phrase of the 502 page, and a no-internet error for a closed
        // port.
        Assert.Equal("ISBN 9781593279288 not found", (await bookInfo.SearchAsync("9781593279288", firstBook: true)).ErrorOrNull);
        Assert.Equal("Bad Gateway", (await ServerFixture.BehindBadGateway(() => bookInfo.SearchAsync("9780306406157", firstBook: true))).ErrorOrNull);

        var server = Environment.GetEnvironmentVariable("MISALIO_API_URL");
        var closedPort = global::Device.Phone.FreePort();
        Environment.SetEnvironmentVariable("MISALIO_API_URL", $"http://127.0.0.1:{closedPort}");
        try
        {
            Assert.True((await bookInfo.SearchAsync("9780306406157", firstBook: true)).ErrorOrNull.IsNoInternetConnection());
        }
        finally
        {
            Environment.SetEnvironmentVariable("MISALIO_API_URL", server);
        }
    }
}
