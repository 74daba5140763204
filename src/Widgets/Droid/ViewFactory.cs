using Android.Content;
using Android.Views;
using Widgets.Core;

namespace Widgets.Droid
{
    /// <summary>An Android view that shows a widget and follows its changes.</summary>
    public interface IWidgetView
    {
        View AndroidView { get; }

        AWidget Widget { get; set; }
    }

    /// <summary>Turns widget trees into Android views, by the view registered for each widget type.</summary>
    public class ViewFactory
    {
        /// <summary>
        /// Keyed by the exact widget type; CreateView walks up to base types.
        /// </summary>
        readonly Dictionary<Type, Func<ViewFactory, IWidgetView>> _views = new();

        public Context Context { get; }

        public ViewFactory(Context context)
        {
            Context = context;
            // The AWidget registration is the fallback for every widget type without a view of its
            // own, and it ends the base-type walk in CreateView.
            RegisterView<AWidget, WidgetGroupView>(f => new WidgetGroupView(f));
            RegisterView<BorderWidget, BorderWidgetView>(f => new BorderWidgetView(f));
            RegisterView<TextWidget, TextWidgetView>(f => new TextWidgetView(f));
            RegisterView<ButtonWidget, ButtonWidgetView>(f => new ButtonWidgetView(f));
            RegisterView<TextInputWidget, TextInputWidgetView>(f => new TextInputWidgetView(f));
            RegisterView<ImageWidget, ImageWidgetView>(f => new ImageWidgetView(f));
        }

        public void RegisterView<TWidget, TView>(Func<ViewFactory, TView> create)
            where TWidget : AWidget
            where TView : View, IWidgetView
        {
            // A later registration for the same widget type replaces the earlier one.
            _views[typeof(TWidget)] = f => create(f);
        }

        /// <summary>The view of a root widget: it lays the widgets out in its own size.</summary>
        public ViewGroup GetView(RootWidget root)
        {
            // The cast throws if the view found for RootWidget is not a ViewGroup.
            return (ViewGroup)CreateView(root).AndroidView;
        }

        /// <summary>A view for the widget, by the registration of its type or of its nearest base type.</summary>
        public IWidgetView CreateView(AWidget widget)
        {
            var type = widget.GetType();
            // Ends at AWidget at the latest, because the constructor registers it.
            while (!_views.ContainsKey(type))
                type = type.BaseType!;
            var view = _views[type](this);
            // The view binds itself to the widget when Widget is set, for example the camera
            // view's subscriptions.
            view.Widget = widget;
            return view;
        }
    }
}
