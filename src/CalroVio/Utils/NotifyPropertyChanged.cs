using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Utils
{
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaiseChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>Sets the field and, when it changes, raises the change of the property.</summary>
        protected void Setter<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            Setter(ref field, value, propertyName, []);
        }

        /// <summary>Sets the field and, when it changes, raises the change of each named property.</summary>
        protected void Setter<T>(ref T field, T value, string propertyName, params string[] otherNames)
        {
            // Equal values raise nothing, so setting the same value again is silent. The default
            // comparer handles nulls and compares value types without boxing.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            // The field is assigned before raising, so handlers that read the property see the new
            // value.
            field = value;
            RaiseChanged(propertyName);
            RaiseChanged(otherNames);
        }
    }
}
