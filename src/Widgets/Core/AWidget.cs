namespace Widgets.Core
{
    /// <summary>
    /// Base of all widgets: parent link, theme, laid-out frame and gestures. Subclasses raise
    /// Changed through Set.
    /// </summary>
    public abstract class AWidget
    {
        bool _visible = true;
        Theme? _theme;

        /// <summary>Raised when a value that the widget shows, or its frame, changes.</summary>
        public event Action? Changed;

        public AWidget? Parent { get; private set; }

        public LayoutParams? LayoutParams { get; set; }

        public List<SimpleClickGesture> Gestures { get; } = new();

        /// <summary>The laid-out bounds, relative to the parent.</summary>
        public Rect Frame { get; private set; }

        public BindableValue<Vector2> SizeValue { get; } = new(default);

        public bool Visible
        {
            get => _visible;
            set => Set(ref _visible, value);
        }

        /// <summary>Whether this widget and all its parents are visible.</summary>
        public bool IsShown => _visible && (Parent?.IsShown ?? true);

        public Theme? Theme
        {
            // A widget without its own theme uses that of its nearest ancestor that has one.
            get => _theme ?? Parent?.Theme;
            set
            {
                _theme = value;
                // Setting null clears only the widget's own theme; values that styles have already
                // set stay as they are.
                value?.Apply(this);
            }
        }

        public virtual IEnumerable<AWidget> Children => [];

        protected void Set<T>(ref T field, T value)
        {
            // An equal value raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            RaiseChanged();
        }

        protected void RaiseChanged() => Changed?.Invoke();

        protected void Attach(AWidget child)
        {
            child.Parent = this;
            // Theme includes the inherited one, and Apply walks down the tree, so the child and
            // its descendants get the ancestor's styles.
            Theme?.Apply(child);
        }

        protected void Detach(AWidget child)
        {
            // Clears the link only if this widget is still the parent, so a child that was
            // attached elsewhere keeps its new parent.
            if (child.Parent == this)
                child.Parent = null;
        }

        /// <summary>Gives the widget its bounds and lays out its children in them.</summary>
        public void Place(Rect frame)
        {
            Frame = frame;
            // Subscribers to SizeValue hear only of real size changes.
            SizeValue.Value = frame.Size;
            Layout();
            RaiseChanged();
        }

        /// <summary>Places the children again in the widget's current size.</summary>
        public void Layout()
        {
            // Arranging is skipped only when both sides are zero; a 0×50 frame still arranges, and
            // children otherwise keep their old frames.
            if (Frame.Width > 0 || Frame.Height > 0)
                ArrangeChildren(Frame.Size);
        }

        protected virtual void ArrangeChildren(Vector2 size) { }

        /// <summary>A tap on the widget: runs its gestures unless it or a parent is hidden.</summary>
        public virtual bool Tap()
        {
            // True means the tap was taken. A widget with no gestures returns false.
            if (!IsShown || Gestures.Count == 0)
                return false;
            // Copied, so a gesture may change Gestures while the loop runs.
            foreach (var gesture in Gestures.ToList())
                gesture.Action?.Invoke();
            return true;
        }
    }

    public class SimpleClickGesture
    {
        public readonly Action? Action;

        /// <summary>Takes taps and does nothing, so that they reach nothing below.</summary>
        public SimpleClickGesture() { }

        public SimpleClickGesture(Action action)
        {
            Action = action;
        }
    }

    public class RootWidget : AWidget
    {
        AWidget? _content;

        public AWidget? Content
        {
            get => _content;
            set
            {
                if (_content != null)
                    Detach(_content);
                _content = value;
                if (value != null)
                    Attach(value);
                // Does nothing until the root has a non-zero frame.
                Layout();
                RaiseChanged();
            }
        }

        public override IEnumerable<AWidget> Children => _content == null ? [] : [_content];

        protected override void ArrangeChildren(Vector2 size)
        {
            // The content is placed over the whole root by its own LayoutParams.
            _content?.Place(LayoutParams.Place(_content.LayoutParams, new Rect(0, 0, size.X, size.Y)));
        }
    }
}
