/*
 * Wraps the IStorage string store as typed app settings: flags, counters, timestamps, cart JSON
 * and saved login data. Each property reads or writes one fixed key on every access, with nothing
 * cached. Flags are stored by whether a key is present, and numbers are stored as text with 0 as
 * the fallback.
 */
using System.Threading.Tasks;
using Services;
using Utils;

namespace Misalio
{
    public class Cfg
    {
        /// <summary>
        /// Whole seconds from 1970-01-01 to the local clock time, with the fraction cut off;
        /// because DateTime.Now is local, the value includes the local time zone offset.
        /// </summary>
        internal static long CurentTimestamp
        {
            get
            {
                return (long)(System.DateTime.Now - new System.DateTime(1970, 1, 1)).TotalSeconds;
            }
        }

        private readonly IStorage _storage;
        public Cfg(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Reads true while the key is empty, so a new install starts as a first run. Setting false
        /// stores "false", and setting true stores null, which makes it read true again.
        /// </summary>
        internal bool FirstRun
        {
            get
            {
                return _storage.LoadString("SearchPage.FirstRun", null).IsEmpty();
            }
            set
            {
                _storage.SaveString("SearchPage.FirstRun", value ? null : "false");
            }
        }

        public static readonly string AppleId = "YOUR_APPLE_APP_ID";

        internal static readonly string GooglePackageId = "com.example.app";

        /// <summary>
        /// A missing or non-numeric value reads as 0, so a fresh install starts counting from 0.
        /// </summary>
        internal int RunNumber
        {
            get
            {
                string result = _storage.LoadString("Cfg.RunNumber", null);

                int val = 0;

                return result == null || !int.TryParse(result, out val) ? 0 : val;
            }
            set
            {
                _storage.SaveString("Cfg.RunNumber", value.ToString());
            }
        }

        /// <summary>
        /// Raw stored string, or null when nothing has been saved.
        /// </summary>
        public string MarketRef
        {
            get
            {
                return _storage.LoadString("InstallReferrerBroadcastReceiver.INSTALL_REFERRER", null);
            }
            set
            {
                _storage.SaveString("InstallReferrerBroadcastReceiver.INSTALL_REFERRER", value);
            }
        }

        /// <summary>
        /// True is stored as "true" and false as null, so a missing key reads as not reviewed.
        /// </summary>
        internal bool IsReviewed
        {
            get
            {
                return !_storage.LoadString("Cfg.IsReviewed", null).IsEmpty();
            }
            set
            {
                _storage.SaveString("Cfg.IsReviewed", value ? "true" : null);
            }
        }

        internal long ReviewEnabledTimestamp
        {
            get
            {
                // Although the property is long, the text is parsed with int.TryParse, so a stored
                // value outside the Int32 range reads back as 0.
                string result = _storage.LoadString("Cfg.ReviewEnabledTimestamp", null);

                int val = 0;

                return result == null || !int.TryParse(result, out val) ? 0 : val;
            }
            set
            {
                _storage.SaveString("Cfg.ReviewEnabledTimestamp", value.ToString());
            }
        }


        internal long LastNotNowTimestamp
        {
            get
            {
                // Parsed the same way as ReviewEnabledTimestamp: a missing, non-numeric or
                // out-of-Int32-range value gives 0.
                string result = _storage.LoadString("Cfg.LastNotNowTimestamp", null);

                int val = 0;

                return result == null || !int.TryParse(result, out val) ? 0 : val;
            }
            set
            {
                _storage.SaveString("Cfg.LastNotNowTimestamp", value.ToString());
            }
        }

        internal long LastNotNowRunNumber
        {
            get
            {
                string result = _storage.LoadString("Cfg.LastNotNowRunNumber", null);

                int val = 0;

                return result == null || !int.TryParse(result, out val) ? 0 : val;
            }
            set
            {
                _storage.SaveString("Cfg.LastNotNowRunNumber", value.ToString());
            }
        }

        public string SharedBonusCode
        {
            get
            {
                return _storage.LoadString("Cfg.SharedBonusCode", null);
            }
            set
            {
                _storage.SaveString("Cfg.SharedBonusCode", value);
            }
        }
        
        /// <summary>
        /// Cart contents as JSON under "Cart.Items", a different key from CartLegacyItemsJson
        /// below.
        /// </summary>
        public string CartItemsJson
        {
            get
            {
                return _storage.LoadString("Cart.Items", null);
            }
            set
            {
                _storage.SaveString("Cart.Items", value);
            }
        }

        
        public string CartLegacyItemsJson
        {
            get
            {
                return _storage.LoadString("CartItem.All", null);
            }
            set
            {
                _storage.SaveString("CartItem.All", value);
            }
        }
        
        /// <summary>
        /// Unlike the other strings here, a missing email reads as "" rather than null.
        /// </summary>
        internal string email { 

            get { 
                return _storage.LoadString("email", ""); }
            set {
                _storage.SaveString("email", value);
            }
        }

        public string _savedUserId
        {
            get { 
                return _storage.LoadString("_savedUserId", null); }
            set {
                _storage.SaveString("_savedUserId", value);
            }
        }
        public string _savedToken
        {
            get { 
                return _storage.LoadString("_savedToken", null); }
            set {
                _storage.SaveString("_savedToken", value);
            }
        }
        /// <summary>
        /// Forwards to the public _savedUserId, so both names read and write the same storage key.
        /// </summary>
        internal string savedUserId
        {
            get { return _savedUserId; }
            set { _savedUserId = value; }
        }
        internal string savedToken
        {
            get { return _savedToken; }
            set { _savedToken = value; }
        }

        /// <summary>
        /// Checks only for null, so empty strings for the id and token still count as logged in.
        /// </summary>
        public bool IsLoggedIn { get { return savedUserId != null && savedToken != null; } }

        /// <summary>
        /// The saved token is validated against the API. An exception is logged and the credentials
        /// are kept. Only a false result clears the token, which makes IsLoggedIn false while the
        /// user id stays stored.
        /// </summary>
        public async Task CheckSavedToken()
        {
            if (!IsLoggedIn)
                return;

            try
            {
                if (await MisalioApi.ValidateToken(savedUserId, savedToken))
                    return;
            }
            catch (System.Exception e)
            {
                CalroVioLoggerBuilder.Shared.Error(e);
                return;
            }
            
            savedToken = null;
        }


        /// <summary>
        /// Clearing both values makes IsLoggedIn false; a storage failure is logged and not
        /// rethrown.
        /// </summary>
        public void LogOut()
        {
            try
            {
                savedUserId = null;
                savedToken = null;
            }
            catch (System.Exception e)
            {
                CalroVioLoggerBuilder.Shared.Error(e);
            }
        }


        /// <summary>
        /// Presence flag: true is stored as "true" and false as null.
        /// </summary>
        public bool Checkout_IsPaypalMethod
        {
            get { return !_storage.LoadString("Checkout_IsPaypalMethod", null).IsEmpty(); }
            set
            {
                _storage.SaveString("Checkout_IsPaypalMethod", value ? "true" : null);
            }
        }
        
        /// <summary>
        /// An unset key defaults to "true", so auto-add is on until turned off; any stored text
        /// other than exactly "true" reads as false.
        /// </summary>
        public bool Camera_AutoAddToCart
        {
            get 
            {
                var val = _storage.LoadString("Camera_AutoAddToCart", "true");
                return val == "true"; 
            }
            set 
            {
                _storage.SaveString("Camera_AutoAddToCart", value ? "true" : "false");
            }
        }
    }
}
