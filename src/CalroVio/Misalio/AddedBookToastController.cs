/*
 * Shows a short-lived "book added" toast whose title, image URL and price are exposed as
 * properties and announced through the raiseChanged callback. Show warms the image cache, fills
 * the three values, waits 2.5 seconds, then clears them again. Each call takes its token from the
 * shared _toastCts field, and a cancelled token after either await stops that run from writing any
 * values.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Misalio.Core.Services;
using Utils;

namespace Misalio
{
    public class AddedBookToastController
    {
        private readonly Action<string> _raiseChanged;

        public AddedBookToastController(Action<string> raiseChanged)
        {
            _raiseChanged = raiseChanged;
            AddedBookToastTitle = null;
            AddedBookToastUrl = null;
            AddedBookToastPrice = null;
        }


        public string AddedBookToastTitle { get; private set; }

        public string AddedBookToastUrl { get; private set; }

        public string AddedBookToastPrice { get; private set; }

        private CancellationTokenSource _toastCts;
        private DateTime _toastTime = DateTime.MinValue;

        public async Task Show(BookDescription desc, double price)
        {
            // After each await the token is checked, so a cancelled run leaves the properties as
            // they are.
            var c = Tasks.NewCts(ref _toastCts).Token;
            _toastTime = DateTime.Now;

            await ImageUtils.WarmImageCacheByUrlAsync(desc.ImageUrl);

            if (c.IsCancellationRequested)
                return;

            AddedBookToastTitle = desc.Title ?? "-";
            AddedBookToastUrl = desc.ImageUrl;
            // The custom format gives two decimals in the current culture, e.g. 12.5 becomes
            // "$12.50".
            AddedBookToastPrice = $"${price:0.00}";

            _raiseChanged(nameof(AddedBookToastUrl));
            _raiseChanged(nameof(AddedBookToastPrice));
            _raiseChanged(nameof(AddedBookToastTitle));

            // After 2500 ms all three values go back to null, which hides the toast again.
            await Task.Delay(TimeSpan.FromMilliseconds(2500));

            if (c.IsCancellationRequested)
                return;

            AddedBookToastTitle = null;
            AddedBookToastUrl = null;
            AddedBookToastPrice = null;

            _raiseChanged(nameof(AddedBookToastTitle));
            _raiseChanged(nameof(AddedBookToastUrl));
            _raiseChanged(nameof(AddedBookToastPrice));
        }
    }

}
