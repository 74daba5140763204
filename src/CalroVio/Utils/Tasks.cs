/*
 * Small shared helpers: swapping cancellation sources, fire-and-forget tasks whose failures are
 * logged, null-tolerant delegate calls, string checks for e-mail addresses, ISBNs and connection
 * errors, and a predicate-based IndexOf. The fire-and-forget helpers all end in DoNotAwait, which
 * passes any failure to CalroVioLoggerBuilder.Shared.Error.
 */
using Misalio;

namespace Utils
{
    public static class Tasks
    {
        /// <summary>Cancels the previous source in <paramref name="cts"/> and puts a new one there, linked to the tokens.</summary>
        public static CancellationTokenSource NewCts(ref CancellationTokenSource? cts, params CancellationToken[] tokens)
        {
            // With no tokens the new source is independent. Otherwise it is linked to the tokens
            // and is cancelled when any of them is.
            var next = tokens.Length == 0 ? new CancellationTokenSource() : CancellationTokenSource.CreateLinkedTokenSource(tokens);
            // Interlocked.Exchange swaps the new source in atomically and returns the old one,
            // which is then cancelled. On the first call the slot is null, so nothing is
            // cancelled.
            Interlocked.Exchange(ref cts, next)?.Cancel();
            return next;
        }

        public static void DeleteCts(ref CancellationTokenSource? cts)
        {
            // Cancels and clears the slot in one atomic swap; a second call finds null and does
            // nothing.
            Interlocked.Exchange(ref cts, null)?.Cancel();
        }

        /// <summary>Lets the screen update before going on.</summary>
        public static Task NextFrame() => Task.Delay(16);

        public static Task Async(Func<Task> action) => action();

        public static void AsyncVoid(Func<Task> action) => Async(action).DoNotAwait();

        /// <summary>Lets the task run on its own; its failure is logged.</summary>
        public static async void DoNotAwait(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                CalroVioLoggerBuilder.Shared.Error(e);
            }
        }
    }

    public static class Actions
    {
        public static void TryInvoke(this Action? action) => action?.Invoke();

        public static void TryInvoke<T>(this Action<T>? action, T argument) => action?.Invoke(argument);
    }

    public static class StringExtensions
    {
        public const string NoInternetConnection = "No internet connection";

        public static bool IsEmpty(this string? value) => string.IsNullOrEmpty(value);

        public static bool IsEmail(this string? value) =>
            value != null && System.Text.RegularExpressions.Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>An ISBN-10 (the last digit may be X) or ISBN-13 whose check digit is right.</summary>
        public static bool IsISBN(this string? value)
        {
            if (value == null)
                return false;
            // ISBN-13: the digits, weighted 1, 3, 1, 3 and so on, must sum to a multiple of 10.
            // For example, 9780306406157 sums as 9+21+8+0+3+0+6+12+0+18+1+15+7 = 100, so it is
            // valid. Hyphens or spaces make the check fail.
            if (value.Length == 13 && value.All(char.IsAsciiDigit))
                return value.Select((c, i) => (c - '0') * (i % 2 == 0 ? 1 : 3)).Sum() % 10 == 0;
            // ISBN-10: the digits are weighted 10 down to 1, with X counting as 10, and the sum
            // must divide by 11. For example, 0306406152 sums as 0+27+0+42+24+0+24+3+10+2 = 132 =
            // 12×11, so it is valid.
            if (value.Length == 10 && value[..9].All(char.IsAsciiDigit) && (char.IsAsciiDigit(value[9]) || value[9] is 'X' or 'x'))
                return value.Select((c, i) => (c is 'X' or 'x' ? 10 : c - '0') * (10 - i)).Sum() % 11 == 0;
            return false;
        }

        /// <summary>
        /// Matches only the exact NoInternetConnection text.
        /// </summary>
        public static bool IsNoInternetConnection(this string? error) => error == NoInternetConnection;

        /// <summary>
        /// Any HttpRequestException, whether thrown directly or found at any depth of
        /// InnerException, counts as a lost connection, whatever its actual cause.
        /// </summary>
        public static bool IsNoInternetConnection(this Exception exception) =>
            exception is HttpRequestException || exception.InnerException?.IsNoInternetConnection() == true;

        /// <summary>
        /// Unwraps nested AggregateExceptions through each one's first inner exception, then
        /// returns that exception's message.
        /// </summary>
        public static string ExtractMessage(this Exception exception) =>
            exception is AggregateException { InnerException: { } inner } ? inner.ExtractMessage() : exception.Message;
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// If min is greater than max, the result is min.
        /// </summary>
        public static int Clamp(this int value, int min, int max) => Math.Max(min, Math.Min(max, value));

        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            var index = 0;
            foreach (var item in items)
            {
                if (predicate(item))
                    return index;
                index++;
            }
            // Returns -1 when nothing matches, which includes an empty sequence.
            return -1;
        }
    }
}

public static class AKUtils
{
    public static void Trace(params object?[] values)
    {
        System.Diagnostics.Debug.WriteLine(string.Join(" ", values));
    }
}
