// Stand-in for .NET MAUI: bindable objects, bindable properties and bindings.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object? DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal BindingPropertyChangedDelegate? PropertyChanged { get; }

        BindableProperty(string propertyName, Type returnType, Type declaringType, object? defaultValue, BindingMode defaultBindingMode, BindingPropertyChangedDelegate? propertyChanged)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            PropertyChanged = propertyChanged;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate? propertyChanged = null)
            => new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate? propertyChanged = null)
            => new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

        readonly Dictionary<BindableProperty, object?> _values = new();
        readonly Dictionary<BindableProperty, BindingExpression> _bindings = new();
        object? _inheritedContext;

        public event PropertyChangedEventHandler? PropertyChanged;

        public object? BindingContext
        {
            get => _values.TryGetValue(BindingContextProperty, out var context) ? context : _inheritedContext;
            set
            {
                var old = BindingContext;
                _values[BindingContextProperty] = value;
                if (!Equals(old, value))
                    BindingContextChanged();
            }
        }

        internal void SetInheritedBindingContext(object? context)
        {
            if (_values.ContainsKey(BindingContextProperty) || Equals(_inheritedContext, context))
                return;
            _inheritedContext = context;
            BindingContextChanged();
        }

        void BindingContextChanged()
        {
            RefreshBindings(binding => binding is Binding { Source: null });
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged() { }

        internal void RefreshBindings(Func<BindingBase, bool> which)
        {
            foreach (var binding in _bindings.Values.ToList())
                if (which(binding.Binding))
                    binding.Apply();
        }

        public object? GetValue(BindableProperty property)
        {
            return _values.TryGetValue(property, out var value) ? value : property.DefaultValue;
        }

        internal bool IsSet(BindableProperty property) => _values.ContainsKey(property);

        public void SetValue(BindableProperty property, object? value)
        {
            if (property == BindingContextProperty)
            {
                BindingContext = value;
                return;
            }
            SetValueCore(property, value, fromBinding: false);
        }

        internal void SetValueCore(BindableProperty property, object? value, bool fromBinding)
        {
            value = ValueConverter.To(value, property.ReturnType);
            var old = GetValue(property);
            _values[property] = value;
            if (Equals(old, value))
                return;
            // No PropertyChanging event is raised before the value changes, unlike a real MAUI
            // BindableObject.
            property.PropertyChanged?.Invoke(this, old!, value!);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding && _bindings.TryGetValue(property, out var binding))
                binding.PushBack(value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (_bindings.Remove(targetProperty, out var old))
                old.Detach();
            var expression = new BindingExpression(this, targetProperty, binding);
            _bindings[targetProperty] = expression;
            expression.Apply();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter? converter = null, object? converterParameter = null, object? source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            Source = source;
        }

        public string Path { get; set; } = ".";
        public IValueConverter? Converter { get; set; }
        public object? ConverterParameter { get; set; }
        public object? Source { get; set; }
        public string? StringFormat { get; set; }
    }

    /// <summary>A binding to a property of the templated view whose control template holds the element.</summary>
    public sealed class TemplateBinding : BindingBase
    {
        public TemplateBinding(string path, BindingMode mode = BindingMode.Default, IValueConverter? converter = null, object? converterParameter = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
        }

        public string Path { get; }
        public IValueConverter? Converter { get; }
        public object? ConverterParameter { get; }
    }

    /// <summary>A binding at work: follows its source's changes, and pushes the target's back when two-way.</summary>
    sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly List<(INotifyPropertyChanged source, PropertyChangedEventHandler handler)> _listeners = new();
        object? _leaf;
        PropertyInfo? _leafProperty;

        public readonly BindingBase Binding;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            _target = target;
            _property = property;
            Binding = binding;
        }

        string Path => Binding is Binding b ? b.Path : ((TemplateBinding)Binding).Path;
        IValueConverter? Converter => Binding is Binding b ? b.Converter : ((TemplateBinding)Binding).Converter;
        object? Parameter => Binding is Binding b ? b.ConverterParameter : ((TemplateBinding)Binding).ConverterParameter;
        BindingMode Mode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        object? Source => Binding switch
        {
            Controls.Binding { Source: { } source } => source,
            Controls.Binding => _target.BindingContext,
            _ => (_target as Element)?.TemplatedParent,
        };

        public void Detach()
        {
            foreach (var (source, handler) in _listeners)
                source.PropertyChanged -= handler;
            _listeners.Clear();
        }

        public void Apply()
        {
            Detach();
            object? value = Source;
            _leaf = null;
            _leafProperty = null;
            // Splits the path only at dots, so an indexer part such as Items[0] is looked up as a
            // property name, finds nothing and yields null; real MAUI bindings support indexers.
            var parts = Path == "." ? [] : Path.Split('.');
            for (int i = 0; i < parts.Length && value != null; i++)
            {
                if (value is INotifyPropertyChanged notifying)
                {
                    var name = parts[i];
                    PropertyChangedEventHandler handler = (_, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                            Apply();
                    };
                    notifying.PropertyChanged += handler;
                    _listeners.Add((notifying, handler));
                }
                _leaf = value;
                _leafProperty = value.GetType().GetProperty(parts[i]);
                value = _leafProperty?.GetValue(value);
            }
            if (Mode == BindingMode.OneWayToSource)
                PushBack(_target.GetValue(_property));
            if (Source == null || Mode == BindingMode.OneWayToSource)
                return;
            if (Converter != null)
                value = Converter.Convert(value!, _property.ReturnType, Parameter!, CultureInfo.CurrentCulture);
            if (Binding is Binding { StringFormat: { } format })
                value = string.Format(CultureInfo.InvariantCulture, format, value);
            _target.SetValueCore(_property, value, fromBinding: true);
        }

        public void PushBack(object? value)
        {
            if (Mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource) || _leafProperty is not { CanWrite: true } property)
                return;
            if (Converter != null)
                value = Converter.ConvertBack(value!, property.PropertyType, Parameter!, CultureInfo.CurrentCulture);
            property.SetValue(_leaf, ValueConverter.To(value, property.PropertyType));
        }
    }
}
