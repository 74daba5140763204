/*
 * Checks how MAUI hosts the widget system on the device. A shown page must give a
 * WidgetsHostControl its handler and root widget, and must take them away again. An activity's
 * view factory must not outlive the activity. A XAML view must bind both ways through its
 * converter. The class is in the "Device" collection, so its tests do not run in parallel with the
 * other tests in that collection, which touch the device statics.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.OS;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Widgets.Core;
using Widgets.Droid;
using Widgets.Maui.Controls;

namespace QuaveRex.Tests;

[Collection("Device")]
public class MauiTests
{
    /// <summary>
    /// Name raises PropertyChanged on every set, and that is what carries person.Name = "Cid" back
    /// into the entry.
    /// </summary>
    class Person : INotifyPropertyChanged
    {
        string? _name;

        public string? Name
        {
            get => _name;
            set { _name = value; PropertyChanged?.Invoke(this, new(nameof(Name))); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>
    /// CreateMauiApp defers to the given delegate, so each test builds its own MauiApp around its
    /// own page.
    /// </summary>
    class HostApplication(Func<MauiApp> create) : MauiApplication(0, Android.Runtime.JniHandleOwnership.DoNotTransfer)
    {
        protected override MauiApp CreateMauiApp() => create();
    }

    [Fact]
    public async Task ShownPageGivesWidgetsHostControlItsHandlerAndRootWidget()
    {
        ViewFactory? registered = null;
        // The ??= keeps only the first factory handed to the callback, and the test later compares
        // that factory with the activity's.
        ViewFactoryServiceContainer.AddRegistration(factory => registered ??= factory);
        var control = new WidgetsHostControl();
        var page = new ContentPage { Content = control };
        var widget = new TextWidget { Text = "Scan ISBN" };

        var activity = await Looper.MainLooper.RunAsync(() =>
        {
            new HostApplication(() => MauiApp.CreateBuilder()
                .UseMauiApp(_ => new Application { MainPage = page })
                .ConfigureWidgetsHostHandlers()
                .Build()).OnCreate();
            var activity = new MauiAppCompatActivity();
            activity.PerformCreate(null);
            return activity;
        });

        var handler = Assert.IsType<WidgetsHostControlHandler>(control.Handler);
        Assert.Same(ViewFactoryServiceContainer.GetFactory(activity), registered);
        var root = Assert.IsType<RootWidget>(((IWidgetView)handler.PlatformView).Widget);
        control.Content = widget;
        Assert.Same(widget, root.Content);
        Assert.Equal(new Vector2(360, 640), widget.SizeValue.Value);

        // Replacing the window's page detaches the old one, so the root widget drops its content
        // and the control loses its handler.
        activity.MauiWindow!.Page = new ContentPage();
        Assert.Null(root.Content);
        Assert.Null(control.Handler);
    }

    [Fact]
    public void FactoryOfAGoneActivityIsLetGo()
    {
        // NoInlining keeps the activity and its factory out of the test method's frame, so no
        // local keeps them reachable. Collecting twice around WaitForPendingFinalizers also frees
        // what finalizers release.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeakReference FactoryOfNewActivity() => new(ViewFactoryServiceContainer.GetFactory(new MauiAppCompatActivity()));

        var factory = FactoryOfNewActivity();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        Assert.False(factory.IsAlive);
    }

    [Fact]
    public void XamlViewLoadsAndBindsBothWays()
    {
        var person = new Person { Name = "Ann" };
        var view = new XamlView { BindingContext = person };

        Assert.Equal("Ann", view.NameEntry.Text);
        Assert.Equal("Hello, Ann", view.GreetingLabel.Text);
        Assert.Equal(1, view.NameEntry.GetValue(Grid.RowProperty));

        view.NameEntry.Text = "Bob";
        Assert.Equal("Bob", person.Name);
        Assert.Equal("Hello, Bob", view.GreetingLabel.Text);

        person.Name = "Cid";
        Assert.Equal("Cid", view.NameEntry.Text);
    }
}
