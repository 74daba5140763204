/*
 * Builds the Android MauiApp when the process starts. CreateMauiApp first initialises the device
 * layer, widget factories and image utilities, then constructs the platform services and packs
 * them into one MisalioServicesContainer. The App factory captures that container and a wait
 * callback, so the app shares these service instances. Handler mappings then route CustomView,
 * Image, Entry and WebView to their renderers before Build.
 */
using Android.App;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Controls.Hosting;
using CalroVio;
using CalroVio.NewPages;
using Misalio;
using Misalio.Core;
using AK;
using AK.Droid;
using Renderers;
using Utils;
using Services;
using Widgets.Maui.Controls;
using Microsoft.Maui.Controls;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace QuaveRex
{
	[Application]
	public class MainApplication : MauiApplication
	{
		/// <summary>
		/// Android calls this constructor to wrap the native application object, and ownership
		/// tells the runtime who releases the JNI handle.
		/// </summary>
		public MainApplication(nint handle, JniHandleOwnership ownership)
			: base(handle, ownership)
		{ }

		protected override MauiApp CreateMauiApp()
		{
			// setting server
			MisalioDevice.Init(MisalioDevice.PlatformId.MauiAndroid);

			// setting widgets
			Widgets.Maui.Controls.ViewFactoryServiceContainer.AddRegistration(
				Widgets.Camera.Droid.CameraWidgetModule.Register
			);

			// setting image utils
			ImageUtils.FromStream = ImageUtils_Android.FromStream;
			// The same assembly is also handed to ImageRepository below.
			ImageUtils.Assemblies.Add(typeof(QuaveRex.MisalioResourceAssemblyType).Assembly);

			// setting maui services
			var assetProfile = new AppEmbeddedResourceProfile();
			var embeddedResourceService = new EmbeddedResourceService(
				new[] { assetProfile }
			);

			// Only the first two services below use this local; the other arguments read
			// AndroidActivityService.Instance directly.
			var activityService = AndroidActivityService.Instance;

			// Analytics calls go through one composite that wraps two backends, and both are bound
			// to the activity service.
			var analyticsService = new CompositeAnalyticsService(
				new AppsFlyerAnalyticsService("APPSFLYER_DEV_KEY", activityService),
				new FirebaseAnalyticsService(activityService)
			);

			var imageRepository = new ImageRepository(
				new ImageFactoryWrapper(activityService),
				new[] { typeof(QuaveRex.MisalioResourceAssemblyType).Assembly }
			);

			// The second argument to FacebookSdkService is true whenever MisalioApi.Host differs
			// from the host string compared here.
			var services = new MisalioServicesContainer(
				alert : new AlertService(AndroidActivityService.Instance),
				analytics : analyticsService,
				appleSignIn : new EmptyAppleSignInService(),
				misalioApi : new Misalio.Misalio.Model.Requests.MisalioApiService(),
				cameraPermission : new CameraPermissionService(AndroidActivityService.Instance),
				copyPaste : new CopyPasteService(AndroidActivityService.Instance),
				cryptography : new CryptographyService(),
				externalApp : new ExternalAppService(AndroidActivityService.Instance),
				facebookSdk : new FacebookSdkService(AndroidActivityService.Instance, MisalioApi.Host != "misalio.example"),
				googleHelper : new GoogleHelperService(AndroidActivityService.Instance),
				platformInfo : new PlatformInfo(AndroidActivityService.Instance),
				screenOn : new ScreenOnService(AndroidActivityService.Instance),
				sound : new SoundService(AndroidActivityService.Instance, embeddedResourceService),
				storage : new Storage(),
				systemActions : new SystemActionsService(AndroidActivityService.Instance),
				vibrate : new VibrateService(AndroidActivityService.Instance),
				imageRepository: imageRepository,
				pushNotifications: new FirebasePushNotifications()
			);

			// main setup

			return MauiApp.CreateBuilder(useDefaults : true)
				.UseMauiApp<App>(s =>
				{
					// The factory closes over services, so App gets the same instances that were
					// built above.
					return new App(
						services : services,
						// Method that waits for required values availability
						waitForValues : async () =>
						{
							// This first waits for an activity, then checks PlatformInfo again and
							// again until the screen reports a width and height above zero.
							await AndroidActivityService.Instance.GetActivityAsync();
							while (true)
							{
								// On each pass the code subscribes to Changed and disposes the
								// subscription before it reads the size.
								services.PlatformInfo.Changed.Subscribe().Dispose();
								if (services.PlatformInfo.ScreenWidth > 0 && services.PlatformInfo.ScreenHeight > 0)
									break;
								// The loop yields for at least a millisecond between checks, and
								// it ends only when both dimensions are positive.
								await Task.Delay(1);
							}
						}
					);
				})
                .ConfigureMauiHandlers(
					handlers => 
					{
						// Each ConfigureMauiHandlers call adds one control-to-renderer mapping,
						// and the four calls cover CustomView, Image, Entry and WebView.
						handlers.AddHandler<CustomView, CustomViewRenderer>();
					}
				)
                .ConfigureMauiHandlers(
					handlers => 
					{
						handlers.AddHandler<Image, DefaultImageRenderer>();
					}
				)
                .ConfigureMauiHandlers(
					handlers => 
					{
						handlers.AddHandler<Entry, DefaultEntryRenderer>();
					}
				)
                .ConfigureMauiHandlers(
					handlers => 
					{
						handlers.AddHandler<WebView, DefaultWebViewRenderer2>();
					}
				)
                .ConfigureWidgetsHostHandlers() // platform-specific widgets
			.Build();
		}
	}
}
