/*
 * Drives the app end to end by sending text commands to a Phone; each command answers with the
 * screen as text, and the tests assert on pieces of that text: page headers such as "== LoginPage2
 * ==", bracketed buttons, lines joined by \n and "-- alert" blocks. Most tests start from a new
 * install moved past the tutorial, show barcode pictures to the camera, and walk the cart, sign-in
 * and checkout screens, sending "quit" before asserting so a failed assertion does not leave the
 * app running. The class is in the "Device" collection, so xUnit does not run it in parallel with
 * other classes of that collection, and several tests change static or process-wide state:
 * Console.Error, Context.DataDirectory, the camera picture and the MISALIO_API_URL variable.
 */
using System.Text.RegularExpressions;
using Device;
using Misalio;

namespace QuaveRex.Tests;

/// <summary>The app started as the phone starts it, used through its screens as a user would.</summary>
[Collection("Device")]
public class AppTests
{
    /// <summary>
    /// The bottom tabs and the search button are tapped by coordinates. The soft keyboard test
    /// shows that the screen text stops listing 120,591 while the keyboard is up.
    /// </summary>
    const string BottomCartTab = "tap 120,591";
    const string BottomProfileTab = "tap 240,591";
    const string SearchButton = "tap 15,60";

    /// <summary>
    /// These two ISBN-13 pictures are the books the tests scan. Programming Pearls costs $9.25 on
    /// its own, and the two books together come to $20.45, so The C Programming Language adds
    /// $11.20.
    /// </summary>
    static readonly string Pearls = Pictures.Ean13("9780306406157");
    static readonly string CLanguage = Pictures.Ean13("9780131103627");

    /// <summary>
    /// Sends the commands in order and returns only the screen that the last one answers with; with
    /// no commands it returns the empty string.
    /// </summary>
    static async Task<string> Run(Phone phone, params string[] commands)
    {
        var screen = "";
        foreach (var command in commands)
            screen = await phone.CommandAsync(command);
        return screen;
    }

    /// <summary>Scans the picture and waits until the screen shows the text (the camera works at its own pace).</summary>
    static async Task<string> Scan(Phone phone, string picture, string until)
    {
        // Polls at most 60 times, 250 ms apart, so it waits about 15 seconds plus the time the
        // commands take. If the text never shows, it returns the last screen anyway, and the
        // caller's assertion fails on that screen; callers that ignore the result fail at their
        // next step instead.
        var screen = await phone.CommandAsync($"scan {picture}");
        for (int i = 0; i < 60 && !screen.Contains(until); i++)
        {
            await Task.Delay(250);
            screen = await phone.ScreenAsync();
        }
        return screen;
    }

    /// <summary>A new install, past the tutorial, at the scanner.</summary>
    static async Task<Phone> StartAtScanner()
    {
        // The install is set up before the phone starts. A new install opens on the tutorial, as
        // the first test checks, and "tap Skip" leaves it for the scanner.
        ServerFixture.NewInstall();
        var phone = await Phone.StartAsync();
        await phone.CommandAsync("tap Skip");
        return phone;
    }

    /// <summary>Registers a new user from the cart; the checkout's step 1 shows. Gives the email.</summary>
    static async Task<string> RegisterUpToStep1(Phone phone)
    {
        // Each run uses a fresh random address because the server answers 409 to a second
        // registration with the same email.
        var email = $"{Guid.NewGuid():N}@example.com";
        await Run(phone, BottomCartTab, "tap Checkout", "tap Register",
            $"type [Enter email] {email}", $"type [Repeat email] {email}", "type [Password] secret1", "type [Repeat password] secret1", "tap Create account");
        return email;
    }

    /// <summary>
    /// Step 1 asks for the repeated email and the password again, as well as the address. The first
    /// "tap Next" leaves step 1 and the second leaves step 2, so the screen returned is step 3.
    /// </summary>
    static Task<string> CompleteStep1UpToStep3(Phone phone, string email) =>
        Run(phone, $"type [Repeat email] {email}", "type [Password] secret1", "type [First name] Ann", "type [Last name] Lee", "type [Address 1] 1 Main St",
            "type [City] Springfield", "type [State] Illinois", "type [ZIP] 62701", "type [Phone] 5550100", "tap Next", "tap Next");

    static async Task<string> RegisterUpToStep3(Phone phone) => await CompleteStep1UpToStep3(phone, await RegisterUpToStep1(phone));

    /// <summary>
    /// Registers through the API rather than through the app, so the sign-in tests start with an
    /// account that already exists and password secret1.
    /// </summary>
    static async Task<string> SignedUpUser()
    {
        var email = $"{Guid.NewGuid():N}@example.com";
        await MisalioApi.Register(email, "secret1", null);
        return email;
    }

    [Fact]
    public async Task FirstStartShowsTheTutorialAndTheNextStartTheScanner()
    {
        var install = ServerFixture.NewInstall();
        var phone = await Phone.StartAsync();
        Assert.StartsWith("== TutorialPage2 ==", await phone.ScreenAsync());
        await phone.CommandAsync("quit");

        // Pointing the static data directory at the same install makes the second start reuse the
        // first start's data, so the app opens on the scanner instead of the tutorial.
        Android.Content.Context.DataDirectory = install;
        phone = await Phone.StartAsync();
        var screen = await phone.ScreenAsync();
        await phone.CommandAsync("quit");

        Assert.StartsWith("== WidgetsHostPage ==", screen);
        Assert.Contains("(camera)", screen);
        // No file whose name starts with font- is left in the install's cache folder after the two
        // starts.
        Assert.Empty(Directory.GetFiles(Path.Combine(install, "cache"), "font-*"));
    }

    [Fact]
    public async Task ScannedBookIsAddedToTheCart()
    {
        var phone = await StartAtScanner();
        var log = new StringWriter();
        var stderr = Console.Error;
        // The phone's log goes to stderr, which is swapped for a synchronized writer so that
        // writes from other threads land in one buffer. The finally puts the real stream back, so
        // later tests see the normal stderr even if a step throws.
        Console.SetError(TextWriter.Synchronized(log));
        string scanned, cart;
        try
        {
            scanned = await Scan(phone, Pearls, "Added to cart");
            cart = await Run(phone, BottomCartTab);
            await phone.CommandAsync("quit");
        }
        finally
        {
            Console.SetError(stderr);
        }

        Assert.Contains("I/MediaPlayer: released complete3.wav", log.ToString());
        // The scan shows the book's title, its price and the confirmation on consecutive lines.
        Assert.Contains("Programming Pearls\n$9.25\nAdded to cart", scanned);
        Assert.Contains("Programming Pearls", cart);
        Assert.Contains("Total: $9.25", cart);
    }

    [Fact]
    public async Task WithoutCameraPermissionTheScannerOffersTheSettings()
    {
        ServerFixture.NewInstall();
        var phone = await Phone.StartAsync();
        try
        {
            // The camera is denied before Skip, so the scanner opens without permission. The wait
            // gives the scanner a second to show the permission message and its button.
            var screen = await Run(phone, "deny camera", "tap Skip", "wait 1000");
            var settings = await Run(phone, "tap Open settings");

            Assert.Contains("No camera permissions\n[Open settings]", screen);
            Assert.Contains("(opened package:com.example.app)", settings);
        }
        finally
        {
            // Camera permission is granted again and the phone quits in the finally, so both
            // happen even when an assertion in the try fails.
            await Run(phone, "allow camera", "quit");
        }
    }

    [Fact]
    public async Task SoftKeyboardBringsTheIsbnKeysAndTheCameraTapHidesIt()
    {
        var phone = await StartAtScanner();
        var keyboard = await Run(phone, "tap Enter ISBN");
        var typed = await Run(phone, "tap 978", "tap X");
        var hidden = await Run(phone, "tap area");
        await phone.CommandAsync("quit");

        Assert.Contains("[978]\n[X]", keyboard);
        Assert.Contains("(soft keyboard)", keyboard);
        // While the soft keyboard is up, the bottom bar's coordinates are not in the screen text;
        // after "tap area" they are back and the ISBN keys are gone.
        Assert.DoesNotContain("120,591", keyboard);
        Assert.Contains("[Enter ISBN: 978X]", typed);
        Assert.DoesNotContain("(soft keyboard)", hidden);
        Assert.DoesNotContain("[978]", hidden);
        Assert.Contains("120,591", hidden);
    }

    [Fact]
    public async Task WithAutoAddOffTheScannedBookWaitsForConfirmation()
    {
        var phone = await StartAtScanner();
        await phone.CommandAsync("tap Auto add to cart");
        var dialog = await Scan(phone, Pearls, "[Add to cart]");
        var cart = await Run(phone, "tap Add to cart", BottomCartTab);
        await phone.CommandAsync("quit");

        Assert.Contains("ISBN13: \n9780306406157", dialog);
        Assert.Contains("You earn $9.25\n[Add to cart]", dialog);
        Assert.Contains("Programming Pearls", cart);
    }

    [Fact]
    public async Task TypedIsbnsThatAreWrongGiveToasts()
    {
        var phone = await StartAtScanner();
        // 9780306406157 is valid: the weighted sum of its first twelve digits (weights 1,3,1,3,…)
        // is 93, so its check digit is (10 − 3) % 10 = 7, and ending in 8 makes it wrong. The
        // 13-digit entries get their toasts without a search tap, while the three-digit entry
        // needs the search button first.
        var wrongCheckDigit = await Run(phone, "type [Enter ISBN] 9780306406158");
        // This ISBN has a valid form, but the server's book list does not contain it, so the
        // server answers "not found".
        var unknown = await Run(phone, "type [Enter ISBN] 9781593279288");
        var tooShort = await Run(phone, "type [Enter ISBN] 123", SearchButton);
        await phone.CommandAsync("quit");

        Assert.Contains("9780306406158\nWrong ISBN", wrongCheckDigit);
        Assert.Contains("ISBN 9781593279288 not found", unknown);
        Assert.Contains("Should be 10 or 13 digits", tooShort);
    }

    [Fact]
    public async Task SignInWithAWrongPasswordGivesItsAlert()
    {
        var email = await SignedUpUser();
        var phone = await StartAtScanner();
        var screen = await Run(phone, BottomProfileTab, "tap Sign in", $"type [Enter email] {email}", "type [Password] wrong1", "tap Sign in");
        var underTheAlert = await Run(phone, "tap Register");
        var answered = await Run(phone, "answer OK");
        await phone.CommandAsync("quit");

        Assert.Contains("-- alert: Sign in --\nWrong email or password", screen);
        // While the alert is open, a tap on the page under it is refused with a "!" line, and the
        // screen still shows LoginPage2 beneath the alert.
        Assert.StartsWith("! nothing to tap named Register while the alert is open\n== LoginPage2 ==", underTheAlert);
        Assert.DoesNotContain("-- alert", answered);
    }

    [Fact]
    public async Task SignedInUserSignsOutInMyAccount()
    {
        var email = await SignedUpUser();
        var phone = await StartAtScanner();
        var signedIn = await Run(phone, BottomProfileTab, "tap Sign in", $"type [Enter email] {email}", "type [Password] secret1", "tap Sign in");
        var signedOut = await Run(phone, "tap Sign out");
        await phone.CommandAsync("quit");

        Assert.StartsWith("== MyAccountPage ==", signedIn);
        Assert.Contains("Sign out", signedIn);
        Assert.Contains("/ Sign in]", signedOut);
        Assert.DoesNotContain("Sign out", signedOut);
    }

    [Fact]
    public async Task RegisteredUserChecksOutAndSeesTheOrderOnTheThankYouPage()
    {
        var phone = await StartAtScanner();
        await Scan(phone, Pearls, "Programming Pearls");
        await Scan(phone, CLanguage, "The C Programming Language");
        var email = await RegisterUpToStep1(phone);
        // A repeat email that does not match raises an alert that must be answered. The following
        // helper then types the correct email over the field.
        var mistyped = await Run(phone, "type [Repeat email] ann@example.org", "tap Next");
        await phone.CommandAsync("answer OK");
        var step3 = await CompleteStep1UpToStep3(phone, email);
        var orderDetails = await Run(phone, "tap Order details");
        var notAccepted = await Run(phone, "back", "tap Submit");
        var thankYou = await Run(phone, "answer OK", "tap I accept", "tap Submit");
        await phone.CommandAsync("quit");

        Assert.Contains("-- alert: Registration --\nThe two email addresses must match", mistyped);
        Assert.StartsWith("== CheckoutStep3Page ==", step3);
        // $20.45 is the sum of the two books: $9.25 plus $11.20.
        Assert.Contains("2 books\n$20.45", step3);
        // 0306406152 is the ISBN-10 form of 9780306406157, so the first line of the order details
        // is Programming Pearls.
        Assert.Contains("ISBN10: 0306406152\nCondition: Good\nQuantity: 1", orderDetails);
        Assert.Contains("Please accept the terms and conditions", notAccepted);
        Assert.StartsWith("== WebBrowserPage2 ==", thankYou);
        Assert.Matches(new Regex(@"\[Thank you! / Order #M\d+ confirmed"), thankYou);
    }

    [Fact]
    public async Task PushedPromoCodeIsAppliedAtCheckout()
    {
        var phone = await StartAtScanner();
        // The push carries the promo code before the cart is filled; at step 3 the code is applied
        // to the order.
        await phone.CommandAsync("push push_notification_action=apply_promo; promo_code=WELCOME5; promo_title=Welcome; promo_body=$5 more");
        await Scan(phone, Pearls, "Programming Pearls");
        await Scan(phone, CLanguage, "The C Programming Language");
        var step3 = await RegisterUpToStep3(phone);
        // When the promo check fails behind the bad gateway, the order still shows its two books
        // at $20.45, and an alert reports the gateway error.
        var promoUnchecked = await ServerFixture.BehindBadGateway(() => Run(phone, "back", "tap Next"));
        await phone.CommandAsync("quit");

        // The promo adds its $5.00 to the order, so the total is $20.45 + $5.00 = $25.45.
        Assert.Contains("Promo WELCOME5: +$5.00\nTotal: $25.45", step3);
        Assert.Contains("2 books\n$20.45", promoUnchecked);
        Assert.Contains("-- alert: Checkout --\nBad Gateway", promoUnchecked);
    }

    [Fact]
    public async Task ReviewBoxStarsMakeTheReview()
    {
        var phone = await StartAtScanner();
        var review = await Run(phone, "push push_notification_action=open_review; review_text=How do you like us?");
        // Tapping the third grey star turns stars 1 to 3 gold and leaves star 4 grey, and it
        // enables Submit.
        var threeStars = await Run(phone, "tap rate_star_grey.png #3");
        var submitted = await Run(phone, "tap Submit");
        var fiveStars = await Run(phone, "push push_notification_action=open_review; review_text=How do you like us?", "tap rate_star_grey.png #5", "tap Submit");
        await phone.CommandAsync("quit");

        Assert.Contains("Enjoying our App?", review);
        Assert.Contains("[Submit (disabled)]", review);
        Assert.Contains("[ui2.rate_star_gold.png #3]\n[ui2.rate_star_grey.png]", threeStars);
        Assert.Contains("[Submit]", threeStars);
        Assert.StartsWith("== WebBrowserPage2 ==\nContacts", submitted);
        Assert.Contains("(opened market://details?id=", fiveStars);
    }

    [Fact]
    public async Task PayPalSignInSetsTheAccountThatTheOrderIsPaidTo()
    {
        var phone = await StartAtScanner();
        await Scan(phone, Pearls, "Programming Pearls");
        await Scan(phone, CLanguage, "The C Programming Language");
        await RegisterUpToStep3(phone);
        var server = Environment.GetEnvironmentVariable("MISALIO_API_URL");
        // The API address is pointed at a port from Phone.FreePort, so the PayPal page opens with
        // no server answering, and the back arrow must still return to step 3. The finally
        // restores the original value even if that step throws.
        Environment.SetEnvironmentVariable("MISALIO_API_URL", $"http://127.0.0.1:{Phone.FreePort()}");
        string closedOffline;
        try
        {
            closedOffline = await Run(phone, "tap Set your PayPal account", "tap view_arrow_back.png");
        }
        finally
        {
            Environment.SetEnvironmentVariable("MISALIO_API_URL", server);
        }
        var paypalPage = await Run(phone, "tap Set your PayPal account");
        // The user id is read from the ?user= part of the PayPal link that the page shows; the
        // server builds this link from the user's id.
        var userId = Regex.Match(paypalPage, @"\?user=(\w+)").Groups[1].Value;
        // Opening the identity address with an email plays the part of PayPal's return. The server
        // records that email as the user's confirmed PayPal account, and step 3 then shows it with
        // PayPal selected.
        var step3 = await Run(phone, $"go /paypal/process/identity?user={userId}&email=ann.pay@example.com");
        var thankYou = await Run(phone, "tap I accept", "tap Submit");
        await phone.CommandAsync("quit");

        Assert.StartsWith("== CheckoutStep3Page ==", closedOffline);
        Assert.StartsWith("== WebBrowserPage2 ==\nPaypal", paypalPage);
        Assert.Contains("[x] [PayPal]\n[PayPal: ann.pay@example.com]", step3);
        Assert.Matches(new Regex(@"\[Thank you! / Order #M\d+ confirmed"), thankYou);
    }

    [Fact]
    public async Task ConditionsGuideShowsItsTextAndMailLinksOpenTheMailApp()
    {
        var phone = await StartAtScanner();
        await Scan(phone, Pearls, "Programming Pearls");
        var guide = await Run(phone, BottomCartTab, "tap Conditions guide");
        var mail = await Run(phone, "go mailto:help@example.com");
        await phone.CommandAsync("quit");

        Assert.Contains("(web page)\nLike New\nNo marks, writing or highlighting", guide);
        Assert.Contains("(opened mailto:help@example.com)", mail);
        // Opening the mailto link goes to the mail app, and the screen stays on the conditions
        // page.
        Assert.StartsWith("== ConditionInfoPage ==", mail);
    }

    [Fact]
    public async Task CartShowsEachBookOnceAfterTheGuideAndAfterRemove()
    {
        var phone = await StartAtScanner();
        await Scan(phone, Pearls, "Programming Pearls");
        await Scan(phone, CLanguage, "The C Programming Language");
        // Leaving for the conditions guide and coming back must not list either book twice; the
        // two Remove buttons confirm that there are still only two rows.
        var returned = await Run(phone, BottomCartTab, "tap Conditions guide", "tap view_arrow_back.png");
        // "tap Remove" hits the first Remove button, which is in Programming Pearls' row, as the
        // assertions below show.
        var removed = await Run(phone, "tap Remove");
        await phone.CommandAsync("quit");

        Assert.Single(Regex.Matches(returned, "Programming Pearls"));
        Assert.Single(Regex.Matches(returned, "The C Programming Language"));
        Assert.Equal(2, Regex.Matches(returned, @"\[Remove").Count);
        Assert.DoesNotContain("Programming Pearls", removed);
        Assert.Single(Regex.Matches(removed, "The C Programming Language"));
    }
}
