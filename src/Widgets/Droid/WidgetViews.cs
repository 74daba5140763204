/*
 * Android views for each widget kind, created by ViewFactory and bound by assigning Widget.
 * Binding drops the previous widget's subscriptions, and BasicSubscriptions keeps visibility,
 * frame and taps in step. An update delegate then copies widget properties into the native view
 * now and on each change. Container views rebuild their child views when the child list changes,
 * and the root container places its widget tree from its own size during layout. The text input
 * view copies both ways, guarded so that its own writes don't echo back.
 */
using Android.Views;
using Android.Widget;
using Utils;
using Widgets.Core;

namespace Widgets.Droid
{
    /// <summary>A container widget (overflow, grid, stack, root): a view group of its children's views.</summary>
    public class WidgetGroupView : FrameLayout, IWidgetView
    {
        readonly ViewFactory _factory;
        readonly CompositeDisposable _disposables = [];
        readonly List<IWidgetView> _children = new();
        AWidget? _widget;

        public WidgetGroupView(ViewFactory factory) : base(factory.Context)
        {
            _factory = factory;
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _widget!;
            set
            {
                // Old subscriptions are dropped and old child views unbound before the new widget
                // is taken, so nothing from the previous widget keeps updating this view.
                _disposables.Clear();
                SetChildren([]);
                _widget = value;
                // Assigning null, as SetChildren does to retired children, leaves the view empty
                // and unsubscribed.
                if (value == null)
                    return;
                // The root gets its frame from OnLayout instead, so it skips the frame and
                // visibility subscription.
                if (value is not RootWidget)
                    value.BasicSubscriptions(this, _factory, _disposables);
                // This runs at once to build the first children and again on each change, each
                // time working on a snapshot of Children.
                value.OnChanged(() => SetChildren(value.Children.ToList()), _disposables);
            }
        }

        void SetChildren(List<AWidget> widgets)
        {
            // The new widgets are compared in order with the widgets shown, by default equality.
            // An unchanged list returns here; any difference rebuilds every child view rather than
            // reusing any of them.
            if (widgets.SequenceEqual(_children.Select(c => c.Widget)))
                return;
            // Unbinding each old child clears its subscriptions before its view is removed.
            foreach (var child in _children)
                child.Widget = null!;
            _children.Clear();
            RemoveAllViews();
            foreach (var widget in widgets)
            {
                var child = _factory.CreateView(widget);
                _children.Add(child);
                AddView(child.AndroidView);
            }
        }

        /// <summary>The root widget takes the size of its view.</summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // This acts only on a changed layout. A view laid out at left 0, top 0, right 360,
            // bottom 640 places the root at (0, 0, 360, 640).
            if (changed && _widget is RootWidget root)
                root.Place(new Core.Rect(0, 0, right - left, bottom - top));
        }
    }

    /// <summary>Keeps an Android view in step with the widget it shows, until it shows another.</summary>
    sealed class WidgetBinding(ViewFactory factory, IWidgetView view)
    {
        readonly CompositeDisposable _disposables = [];

        public AWidget Widget { get; private set; } = null!;

        public void Bind<TWidget>(AWidget widget, Action<TWidget> update) where TWidget : AWidget
        {
            // Clearing first detaches the previous widget; a null widget then leaves the view
            // bound to nothing.
            _disposables.Clear();
            Widget = widget;
            if (widget == null)
                return;
            widget.BasicSubscriptions(view, factory, _disposables);
            // The cast throws if the widget is not a TWidget, so each view must be given the
            // widget type its update expects.
            widget.OnChanged(() => update((TWidget)widget), _disposables);
        }
    }

    public class BorderWidgetView : View, IWidgetView
    {
        readonly WidgetBinding _binding;

        public BorderWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _binding = new(factory, this);
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _binding.Widget;
            // Only the fill color is copied to the native view.
            set => _binding.Bind<BorderWidget>(value, widget => SetBackgroundColor(widget.FillColor.ToColor()));
        }
    }

    public class TextWidgetView : TextView, IWidgetView
    {
        readonly WidgetBinding _binding;

        public TextWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _binding = new(factory, this);
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _binding.Widget;
            set => _binding.Bind<TextWidget>(value, widget =>
            {
                Text = widget.Text;
                SetTextColor(widget.TextColor.ToColor());
            });
        }
    }

    public class ButtonWidgetView : Button, IWidgetView
    {
        readonly WidgetBinding _binding;

        public ButtonWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _binding = new(factory, this);
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _binding.Widget;
            set => _binding.Bind<ButtonWidget>(value, widget =>
            {
                Text = widget.Text;
                SetTextColor(widget.TextColor.ToColor());
                SetBackgroundColor(widget.BorderFillColor.ToColor());
            });
        }
    }

    public class TextInputWidgetView : EditText, IWidgetView
    {
        readonly WidgetBinding _binding;
        /// <summary>
        /// The flag is true while a copy runs in either direction, so a TextChanged raised by
        /// writing Text from the widget doesn't copy straight back.
        /// </summary>
        bool _syncing;

        public TextInputWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _binding = new(factory, this);
            TextChanged += (_, _) => Sync(() =>
            {
                var widget = (TextInputWidget)_binding.Widget;
                // The selection is copied before the text.
                widget.Selection = (SelectionStart, SelectionEnd);
                widget.Text = Text;
            });
            FocusChange += (_, e) =>
            {
                // Focus changes bypass Sync, so they reach the widget even while a widget-to-view
                // update is requesting or clearing focus.
                if (_binding.Widget is TextInputWidget widget)
                    widget.Focused = e.HasFocus;
            };
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _binding.Widget;
            // Writing Text and the selection here raises TextChanged, which Sync ignores because
            // _syncing is already set.
            set => _binding.Bind<TextInputWidget>(value, widget => Sync(() =>
            {
                Hint = widget.Hint;
                Text = widget.Text;
                SetSelection(widget.Selection.Item1, widget.Selection.Item2);
                if (widget.Focused)
                    RequestFocus();
                else
                    ClearFocus();
            }));
        }

        /// <summary>Copies between the view and the widget one way at a time.</summary>
        void Sync(Action copy)
        {
            // Nothing is copied when no widget is bound or a copy is already running; the finally
            // clears the flag even if the copy throws.
            if (_binding.Widget == null || _syncing)
                return;
            _syncing = true;
            try
            {
                copy();
            }
            finally
            {
                _syncing = false;
            }
        }
    }

    public class ImageWidgetView : ImageView, IWidgetView
    {
        readonly WidgetBinding _binding;

        public ImageWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _binding = new(factory, this);
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _binding.Widget;
            // The update is empty, so only visibility, frame and taps follow the widget.
            set => _binding.Bind<ImageWidget>(value, _ => { });
        }
    }
}
