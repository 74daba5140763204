/*
 * Observable single values for the widgets, plus a bag that disposes subscriptions together.
 * Setting Value raises Changed only when the new value differs under the default equality
 * comparer. Subscribe calls back at once and then on each change. It returns a handle that unhooks
 * the callback, and CompositeDisposable.Clear disposes such handles in bulk.
 */
namespace Widgets.Core
{
    public class BindableValue<T>
    {
        T _value;

        public event Action? Changed;

        public BindableValue(T initial)
        {
            _value = initial;
        }

        public T Value
        {
            get => _value;
            set
            {
                // Equal values are dropped, so for example setting false over false raises
                // nothing.
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                Changed?.Invoke();
            }
        }

        /// <summary>Calls the action on each change.</summary>
        public void Add(Action<T> action)
        {
            // Unlike Subscribe, this gives no immediate call and no way to remove the handler.
            Changed += () => action(_value);
        }

        /// <summary>Calls the action now and on each change, until disposed.</summary>
        public IDisposable Subscribe(Action<T> action)
        {
            void OnChanged() => action(_value);
            Changed += OnChanged;
            action(_value);
            // Each handle removes only its own local handler, so disposing it leaves other
            // listeners in place.
            return new Subscription(() => Changed -= OnChanged);
        }

        public void Subscribe(Action<T> action, Utils.CompositeDisposable disposables)
        {
            disposables.Add(Subscribe(action));
        }

        sealed class Subscription(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }
    }
}

namespace Utils
{
    public class CompositeDisposable : IEnumerable<IDisposable>
    {
        readonly List<IDisposable> _items = new();

        public void Add(IDisposable item) => _items.Add(item);

        public void Clear()
        {
            foreach (var item in _items)
                item.Dispose();
            // Disposes in the order added, then empties the bag so a second Clear disposes nothing
            // again.
            _items.Clear();
        }

        public IEnumerator<IDisposable> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
