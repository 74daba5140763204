/*
 * Preloads data for the books already in the cart, one at a time: it fetches each description,
 * warms its cover image in the cache, then computes the cart's total offer. Every failure is
 * written to the console and never rethrown, so a caller can start this and keep going.
 */
using System;
using Misalio.Core.Services;
using Misalio.Model;
using Utils;

namespace Misalio
{
    public class PreloadBooksComponent
    {
        private readonly ICart _cart;

        private readonly IBookInfoService _bookInfoService;

        public PreloadBooksComponent(ICart cart, IBookInfoService bookInfoService)
        {
            _cart = cart;
            _bookInfoService = bookInfoService;
        }

        public async Task StartAsync()
        {
            try
            {
                foreach(var item in _cart.Items)
                {
                    try
                    {
                        // Items are awaited in turn, so a failing book is logged and skipped
                        // without stopping the others.
                        var desc = await _bookInfoService.GetBookDescriptionAsync(item.ISBN13, item.FirstInCart);
                        await ImageUtils.WarmImageCacheByUrlAsync(desc.ImageUrl);
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine("PreloadBooksComponent|GetBookDescriptionAsync|" + e);
                    }
                }

                try
                {
                    // Runs after the loop, when the descriptions it may need have already been
                    // requested.
                    await CartUtils.GetTotalOffer(_cart, _bookInfoService);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("PreloadBooksComponent|GetTotalOffer|" + e);
                }
            }
            catch (System.Exception e)
            {
                // Catches failures outside the inner blocks, such as while enumerating the cart
                // items.
                Console.WriteLine("PreloadBooksComponent|" + e);
            }
        }
    }
}
