/*
 * Gathers the platform services passed in and builds the app-level ones from them. Book info is
 * built from the API and storage, settings from storage, and the cart from the settings.
 */
using Services;

namespace Misalio
{
    public class MisalioServicesContainer
    {
        public readonly IAlertService Alert;
        public readonly IAnalyticsService Analytics;


        public readonly IAppleSignInService AppleSignIn;

        public readonly ICameraPermissionService CameraPermission;


        public readonly ICopyPasteService CopyPaste;

        public readonly ICryptographyService Cryptography;

        public readonly IExternalAppService ExternalApp;

        public readonly IFacebookSdkService FacebookSdk;

        public readonly IGoogleHelperService GoogleHelper;

        public readonly IPlatformInfo PlatformInfo;
        
        internal readonly IPermissionService Permission;

        internal readonly IPushNotifications PushNotifications;

        public readonly IScreenOnService ScreenOn;

        public readonly ISoundService Sound;

        public readonly IStorage Storage;

        public readonly ISystemActionsService SystemActions;

        public readonly IVibrateService Vibrate;

        public readonly Cfg Config;
        public readonly Misalio.Model.ICart Cart;
        public readonly Misalio.Core.Services.IBookInfoService BookInfo;
        public readonly CalroVio.NewPages.ImageRepository ImageRepository;

        /// <summary>
        /// misalioApi is not stored itself; it only goes into BookInfoService. pushNotifications
        /// may be left out, in which case PushNotifications is null.
        /// </summary>
        public MisalioServicesContainer(
            IAlertService alert,
            IAnalyticsService analytics,
            IAppleSignInService appleSignIn,
            Misalio.Core.Interfaces.IMisalioApiService misalioApi,
            ICameraPermissionService cameraPermission,
            ICopyPasteService copyPaste,
            ICryptographyService cryptography,
            IExternalAppService externalApp,
            IFacebookSdkService facebookSdk,
            IGoogleHelperService googleHelper,

            IPlatformInfo platformInfo,
            IScreenOnService screenOn,
            ISoundService sound,
            IStorage storage,
            ISystemActionsService systemActions,
            IVibrateService vibrate,
            CalroVio.NewPages.ImageRepository imageRepository,
            IPushNotifications? pushNotifications = null
        )
        {
            Alert = alert;
            Analytics = analytics;
            AppleSignIn = appleSignIn;
            CameraPermission = cameraPermission;

            CopyPaste = copyPaste;
            Cryptography = cryptography;
            ExternalApp = externalApp;
            FacebookSdk = facebookSdk;
            GoogleHelper = googleHelper;

            PlatformInfo = platformInfo;
            PushNotifications = pushNotifications;

            ScreenOn = screenOn;

            Sound = sound;
            Storage = storage;
            SystemActions = systemActions;
            Vibrate = vibrate;

            // A static is set here, so every new container replaces the cryptography service used
            // by CryptographyExtension for the whole process.
            CryptographyExtension.Service = cryptography;

            BookInfo = new Misalio.Core.Services.BookInfoService(misalioApi, storage);

            Config = new Cfg(storage);
            // The cart is created after Config because it is built on top of it.
            Cart = new Misalio.Model.Cart(Config);
            ImageRepository = imageRepository;
        }
    }
}
