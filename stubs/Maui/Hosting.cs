// Stand-in for .NET MAUI: the app builder, handlers and their mappers, and the Android application and
// activity that start the app and open its window.
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public interface IMauiContext
    {
        Android.Content.Context Context { get; }

        internal IElementHandler? CreateHandler(Element element);
    }

    public interface IElementHandler
    {
        object? PlatformView { get; }

        void SetMauiContext(IMauiContext mauiContext);

        void SetVirtualView(Element view);

        void DisconnectHandler();
    }

    public interface IPropertyMapper
    {
        IEnumerable<string> Keys { get; }

        void UpdateProperty(IElementHandler handler, Element view, string property);
    }

    public class PropertyMapper<TVirtualView, THandler> : IPropertyMapper
        where THandler : IElementHandler
    {
        readonly Dictionary<string, Action<THandler, TVirtualView>> _mappers = new();

        public Action<THandler, TVirtualView> this[string key]
        {
            get => _mappers[key];
            set => _mappers[key] = value;
        }

        public IEnumerable<string> Keys => _mappers.Keys;

        public void UpdateProperty(IElementHandler handler, Element view, string property)
        {
            if (_mappers.TryGetValue(property, out var map))
                map((THandler)handler, (TVirtualView)(object)view);
        }
    }

    public class CommandMapper
    {
    }

    public class CommandMapper<TVirtualView, THandler> : CommandMapper
    {
    }

    sealed class MauiContext(Android.Content.Context context, Dictionary<Type, Type> handlers) : IMauiContext
    {
        public Android.Content.Context Context { get; } = context;

        IElementHandler? IMauiContext.CreateHandler(Element element)
        {
            // Only the exact runtime type is matched in this stub, so a handler registered for a
            // base type is not used for its subclasses; MAUI falls back to base types when it
            // resolves a handler.
            if (!handlers.TryGetValue(element.GetType(), out var handlerType))
                return null;
            var handler = (IElementHandler)Activator.CreateInstance(handlerType)!;
            handler.SetMauiContext(this);
            handler.SetVirtualView(element);
            return handler;
        }
    }

    sealed class ActivationState(IMauiContext context) : IActivationState
    {
        public IMauiContext Context { get; } = context;
    }

    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(nint handle, JniHandleOwnership ownership) { }

        public static MauiApplication? Current { get; private set; }

        internal MauiApp? Services { get; private set; }

        public Controls.Application? Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Current = this;
            Services = CreateMauiApp();
            Application = Services.CreateApplication();
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        public Window? MauiWindow { get; private set; }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var app = MauiApplication.Current!;
            MauiWindow = app.Application!.OpenWindow(new ActivationState(new MauiContext(this, app.Services!.Handlers)));
        }
    }
}

namespace Microsoft.Maui.Handlers
{
    using Android.Content;
    using Android.Views;

    public abstract class ViewHandler<TVirtualView, TPlatformView> : IElementHandler
        where TVirtualView : Element, IView
        where TPlatformView : View
    {
        readonly IPropertyMapper _mapper;
        TVirtualView? _virtualView;

        /// <summary>
        /// The command mapper is ignored in this stub.
        /// </summary>
        protected ViewHandler(IPropertyMapper mapper, CommandMapper? commandMapper = null)
        {
            _mapper = mapper;
        }

        public IMauiContext? MauiContext { get; private set; }

        public Context Context => MauiContext!.Context;

        public TVirtualView VirtualView => _virtualView!;

        public TPlatformView PlatformView { get; private set; } = null!;

        object? IElementHandler.PlatformView => PlatformView;

        protected abstract TPlatformView CreatePlatformView();

        protected virtual void ConnectHandler(TPlatformView platformView) { }

        protected virtual void DisconnectHandler(TPlatformView platformView) { }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

        public void SetVirtualView(Element view)
        {
            _virtualView = (TVirtualView)view;
            _virtualView.Handler = this;
            PlatformView ??= CreatePlatformView();
            ConnectHandler(PlatformView);
            foreach (var key in _mapper.Keys)
                _mapper.UpdateProperty(this, view, key);
            _virtualView.PropertyChanged += OnPropertyChanged;
        }

        void OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _mapper.UpdateProperty(this, VirtualView, e.PropertyName!);
        }

        public void DisconnectHandler()
        {
            _virtualView!.PropertyChanged -= OnPropertyChanged;
            _virtualView.Handler = null;
            DisconnectHandler(PlatformView);
        }
    }
}

namespace Microsoft.Maui.Hosting
{
    public interface IMauiHandlersCollection
    {
        IMauiHandlersCollection AddHandler<TType, TTypeRender>()
            where TType : IView
            where TTypeRender : IElementHandler;
    }

    public sealed class MauiAppBuilder : IMauiHandlersCollection
    {
        readonly Dictionary<Type, Type> _handlers = new();

        internal Func<IServiceProvider, Controls.Application>? AppFactory;

        public MauiAppBuilder ConfigureMauiHandlers(Action<IMauiHandlersCollection> configure)
        {
            configure(this);
            return this;
        }

        IMauiHandlersCollection IMauiHandlersCollection.AddHandler<TType, TTypeRender>()
        {
            _handlers[typeof(TType)] = typeof(TTypeRender);
            return this;
        }

        public MauiApp Build() => new(AppFactory!, _handlers);
    }

    public sealed class MauiApp : IServiceProvider
    {
        readonly Func<IServiceProvider, Controls.Application> _appFactory;

        internal readonly Dictionary<Type, Type> Handlers;

        internal MauiApp(Func<IServiceProvider, Controls.Application> appFactory, Dictionary<Type, Type> handlers)
        {
            _appFactory = appFactory;
            Handlers = handlers;
        }

        /// <summary>
        /// useDefaults is ignored in this stub; no default handlers or services are registered,
        /// only those added through AddHandler.
        /// </summary>
        public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();

        /// <summary>
        /// This stub always returns null, while a real MauiApp resolves services from its
        /// dependency injection container.
        /// </summary>
        public object? GetService(Type serviceType) => null;

        internal Controls.Application CreateApplication() => _appFactory(this);
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder, Func<IServiceProvider, TApp> implementationFactory)
            where TApp : Application
        {
            builder.AppFactory = implementationFactory;
            return builder;
        }
    }
}
