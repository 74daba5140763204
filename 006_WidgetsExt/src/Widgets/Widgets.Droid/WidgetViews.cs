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
                _disposables.Clear();
                SetChildren([]);
                _widget = value;
                if (value == null)
                    return;
                if (value is not RootWidget)
                    value.BasicSubscriptions(this, _factory, _disposables);
                value.OnChanged(() => SetChildren(value.Children.ToList()), _disposables);
            }
        }

        void SetChildren(List<AWidget> widgets)
        {
            if (widgets.SequenceEqual(_children.Select(c => c.Widget)))
                return;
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
            if (changed && _widget is RootWidget root)
                root.Place(new Core.Rect(0, 0, right - left, bottom - top));
        }
    }

    public class BorderWidgetView : View, IWidgetView
    {
        readonly ViewFactory _factory;
        readonly CompositeDisposable _disposables = [];
        BorderWidget? _widget;

        public BorderWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _factory = factory;
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _widget!;
            set
            {
                _disposables.Clear();
                _widget = (BorderWidget)value;
                if (_widget is not { } widget)
                    return;
                widget.BasicSubscriptions(this, _factory, _disposables);
                widget.OnChanged(() => SetBackgroundColor(widget.FillColor.ToColor()), _disposables);
            }
        }
    }

    public class TextWidgetView : TextView, IWidgetView
    {
        readonly ViewFactory _factory;
        readonly CompositeDisposable _disposables = [];
        TextWidget? _widget;

        public TextWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _factory = factory;
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _widget!;
            set
            {
                _disposables.Clear();
                _widget = (TextWidget)value;
                if (_widget is not { } widget)
                    return;
                widget.BasicSubscriptions(this, _factory, _disposables);
                widget.OnChanged(() =>
                {
                    Text = widget.Text;
                    SetTextColor(widget.TextColor.ToColor());
                }, _disposables);
            }
        }
    }

    public class ButtonWidgetView : Button, IWidgetView
    {
        readonly ViewFactory _factory;
        readonly CompositeDisposable _disposables = [];
        ButtonWidget? _widget;

        public ButtonWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _factory = factory;
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _widget!;
            set
            {
                _disposables.Clear();
                _widget = (ButtonWidget)value;
                if (_widget is not { } widget)
                    return;
                widget.BasicSubscriptions(this, _factory, _disposables);
                widget.OnChanged(() =>
                {
                    Text = widget.Text;
                    SetTextColor(widget.TextColor.ToColor());
                    SetBackgroundColor(widget.BorderFillColor.ToColor());
                }, _disposables);
            }
        }
    }

    public class TextInputWidgetView : EditText, IWidgetView
    {
        readonly ViewFactory _factory;
        readonly CompositeDisposable _disposables = [];
        TextInputWidget? _widget;
        bool _syncing;

        public TextInputWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _factory = factory;
            TextChanged += (_, _) => Sync(() =>
            {
                _widget!.Selection = (SelectionStart, SelectionEnd);
                _widget.Text = Text;
            });
            FocusChange += (_, e) =>
            {
                if (_widget != null)
                    _widget.Focused = e.HasFocus;
            };
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _widget!;
            set
            {
                _disposables.Clear();
                _widget = (TextInputWidget)value;
                if (_widget is not { } widget)
                    return;
                widget.BasicSubscriptions(this, _factory, _disposables);
                widget.OnChanged(() => Sync(() =>
                {
                    Hint = widget.Hint;
                    Text = widget.Text;
                    SetSelection(widget.Selection.Item1, widget.Selection.Item2);
                    if (widget.Focused)
                        RequestFocus();
                    else
                        ClearFocus();
                }), _disposables);
            }
        }

        /// <summary>Copies between the view and the widget one way at a time.</summary>
        void Sync(Action copy)
        {
            if (_widget == null || _syncing)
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
        readonly ViewFactory _factory;
        readonly CompositeDisposable _disposables = [];
        AWidget? _widget;

        public ImageWidgetView(ViewFactory factory) : base(factory.Context)
        {
            _factory = factory;
        }

        public View AndroidView => this;

        public AWidget Widget
        {
            get => _widget!;
            set
            {
                _disposables.Clear();
                _widget = value;
                value?.BasicSubscriptions(this, _factory, _disposables);
            }
        }
    }
}
