// Stand-in for .NET MAUI: elements, visual elements and views, with their logical tree, inherited
// binding context, resources, implicit styles and names from XAML.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public interface IView
    {
    }
}

namespace Microsoft.Maui.Controls
{
    public abstract class Element : BindableObject
    {
        readonly List<Element> _children = new();
        Element? _parent;
        Element? _templatedParent;

        internal Dictionary<string, object>? NameScope;

        public Element? Parent
        {
            get => _parent;
            internal set
            {
                _parent = value;
                SetInheritedBindingContext(value?.BindingContext);
                RefreshTemplateBindings();
                OnParentSet();
            }
        }

        public IReadOnlyList<Element> LogicalChildren => _children;

        public IElementHandler? Handler { get; set; }

        /// <summary>The templated view whose control template made this element, for template bindings.</summary>
        internal Element? TemplatedParent
        {
            get => _templatedParent ?? _parent?.TemplatedParent;
            set
            {
                _templatedParent = value;
                RefreshTemplateBindings();
            }
        }

        void RefreshTemplateBindings()
        {
            RefreshBindings(binding => binding is TemplateBinding);
            foreach (var child in _children)
                child.RefreshTemplateBindings();
        }

        private protected virtual void OnParentSet() { }

        internal void AddLogicalChild(Element child)
        {
            _children.Add(child);
            child.Parent = this;
        }

        /// <summary>Puts the child in the field in place of the one there, as a logical child.</summary>
        internal void ReplaceLogicalChild<T>(ref T? field, T? child) where T : Element
        {
            if (field != null)
                RemoveLogicalChild(field);
            field = child;
            if (child != null)
                AddLogicalChild(child);
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (_children.Remove(child))
                child.Parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in _children)
                child.SetInheritedBindingContext(BindingContext);
        }

        internal object? FindResource(string key)
        {
            for (Element? element = this; element != null; element = element.Parent)
                if (element is VisualElement { IsResourcesCreated: true } visual && visual.Resources.TryGetValue(key, out var value))
                    return value;
            return Application.Current?.Resources.TryGetValue(key, out var found) == true ? found : null;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (Element? e = element; e != null; e = e.Parent)
                if (e.NameScope?.TryGetValue(name, out var found) == true)
                    return (T)found;
            return default!;
        }
    }

    public class VisualElement : Element, IView
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement));
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));

        ResourceDictionary? _resources;
        bool _styled;

        /// <summary>Once in the tree, the element takes the implicit style of its type, under its own values.</summary>
        private protected override void OnParentSet()
        {
            // In this stub an implicit style is looked up only in Application.Current.Resources
            // under the type's full name, and only the first time the element gets a parent; MAUI
            // also searches the resources of the element and its ancestors, and applies the style
            // again when the parent changes.
            if (_styled || Parent == null)
                return;
            _styled = true;
            if (Application.Current?.Resources.TryGetValue(GetType().FullName!, out var style) == true)
                ((Style)style!).Apply(this);
        }

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty)!; set => SetValue(IsVisibleProperty, value); }

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty)!; set => SetValue(IsEnabledProperty, value); }

        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty)!; set => SetValue(InputTransparentProperty, value); }

        public double WidthRequest { get => (double)GetValue(WidthRequestProperty)!; set => SetValue(WidthRequestProperty, value); }

        public double HeightRequest { get => (double)GetValue(HeightRequestProperty)!; set => SetValue(HeightRequestProperty, value); }

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty)!; set => SetValue(BackgroundColorProperty, value); }

        internal bool IsResourcesCreated => _resources != null;

        public ResourceDictionary Resources
        {
            get => _resources ??= new ResourceDictionary();
            set => _resources = value;
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public View()
        {
            var gestures = new ObservableCollection<IGestureRecognizer>();
            gestures.CollectionChanged += OnChildrenChanged;
            GestureRecognizers = gestures;
        }

        /// <summary>Keeps the logical children in step with a collection of children.</summary>
        internal void OnChildrenChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var old in e.OldItems?.OfType<Element>() ?? [])
                RemoveLogicalChild(old);
            foreach (var added in e.NewItems?.OfType<Element>() ?? [])
                AddLogicalChild(added);
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty)!; set => SetValue(MarginProperty, value); }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty)!; set => SetValue(HorizontalOptionsProperty, value); }

        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty)!; set => SetValue(VerticalOptionsProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(TapGestureRecognizer));

        public System.Windows.Input.ICommand? Command { get => (System.Windows.Input.ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public event EventHandler? Tapped;

        /// <summary>A tap on the view that holds the recognizer.</summary>
        public void SendTapped(View sender)
        {
            // The command always gets null and Tapped always gets EventArgs.Empty in this stub;
            // MAUI passes the recognizer's CommandParameter to CanExecute and Execute, and passes
            // TappedEventArgs to Tapped.
            if (Command?.CanExecute(null) != false)
                Command?.Execute(null);
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public sealed class Command : System.Windows.Input.ICommand
    {
        readonly Action<object?> _execute;

        public Command(Action execute) : this(_ => execute()) { }

        public Command(Action<object?> execute)
        {
            _execute = execute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute(parameter);
    }
}
