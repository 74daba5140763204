/*
 * Backs a form that edits a user's details. The constructor fills the entry properties from the
 * values it is given. The Register action checks the fields in order and stops at the first
 * failure, then sends the update through MisalioApi. On success it saves the email to the config
 * and passes the session to the completion callback. Any failure is logged and shown as a
 * "Registration" alert. Loading stays true for the whole attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Misalio.Pages2
{
    class CompleteUserPage2ViewModel : NotifyPropertyChanged
    {
        readonly Session _session;
        readonly Services.IAlertService _alertService;
        readonly Cfg _cfg;
        Action<Session> _updateUserComplete;

        public Action Close { get; }
        public Action Register => OnRegister;
        public bool Loading { get; private set; }
        public string EmailEntry { get; set; }
        public string PasswordEntry { get; set; }
        public string EmailConfirmEntry { get; set; }
        public string FirstNameEntry { get; set; }
        public string LastNameEntry { get; set; }
        public string Address1Entry { get; set; }
        public string Address2Entry { get; set; }
        public string CityEntry { get; set; }
        public int StateEntryIndex {  get; set; }
        public string ZipEntry { get; set; }
        public string PhoneEntry { get; set; }

        public CompleteUserPage2ViewModel(Services.IAlertService alertService, Cfg cfg, Action close, Action<Session> updateUserComplete, Session session, string firstName, string lastName, string email, string address1, string address2, string city, string state, string zip, string phone)
        {
            _alertService = alertService;
            _cfg = cfg;
            Close = close;
            _updateUserComplete = updateUserComplete;
            _session = session;
            FirstNameEntry = firstName;
            LastNameEntry = lastName;
            EmailEntry = email;
            Address1Entry = address1;
            Address2Entry = address2;
            CityEntry = city;
            // The state code is kept as its position in StateCodes.All, matched on Key. The range
            // check in OnRegister rejects any index outside that list.
            StateEntryIndex = StateCodes.All.IndexOf(it => it.Key == state);
            ZipEntry = zip;
            PhoneEntry = phone;
        }

        /// <summary>
        /// Loading's setter raises no notification, so each change goes through here to tell the
        /// view.
        /// </summary>
        void SetLoading(bool loading)
        {
            Loading = loading;
            RaiseChanged(nameof(Loading));
        }

        /// <summary>
        /// Because this is async void, an escaping exception could not be caught by the caller, so
        /// the whole body is wrapped.
        /// </summary>
        async void OnRegister()
        {
            try
            {
                SetLoading(true);
                var email = EmailEntry;
                if (!email.IsEmail())
                {
                    throw new Exception("Email is incorrect");
                }
                if (email != EmailConfirmEntry)
                {
                    throw new Exception("The two email addresses must match");
                }
                if (FirstNameEntry.IsEmpty())
                {
                    throw new Exception("First name is required");
                }
                if (LastNameEntry.IsEmpty())
                {
                    throw new Exception("Last name is required");
                }
                if (Address1Entry.IsEmpty())
                {
                    throw new Exception("Address 1 is required");
                }
                if (CityEntry.IsEmpty())
                {
                    throw new Exception("City is required");
                }
                // The index must be from 0 to Count-1. For example, with 50 entries, -1 or 50 is
                // rejected.
                if (StateEntryIndex < 0 || StateCodes.All.Count <= StateEntryIndex)
                {
                    throw new Exception("State is required");
                }
                var state = StateCodes.All[StateEntryIndex].Key;
                // Only the length is checked: "12345" passes and "1234" fails.
                if (ZipEntry.IsEmpty() || ZipEntry.Length < 5)
                {
                    throw new Exception("ZIP is required");
                }
                // As with ZIP, any seven or more characters pass.
                if (PhoneEntry.IsEmpty() || PhoneEntry.Length < 7)
                {
                    throw new Exception("Phone is required");
                }
                await MisalioApi.UserUpdate(_session, email, FirstNameEntry, LastNameEntry, Address1Entry, Address2Entry, CityEntry, state, ZipEntry, PhoneEntry);
                // The config email changes only after the update call returns, so a failed call
                // leaves it as it was.
                _cfg.email = email;
                _updateUserComplete.TryInvoke(_session);
            }
            catch (Exception ex)
            {
                CalroVioLoggerBuilder.Shared.Error(ex);
                await _alertService.DisplayAlert("Registration", ex.Message, "OK");
            }
            finally
            {
                // This runs after the alert is awaited, so Loading is still true while the alert
                // is open.
                SetLoading(false);
            }
        }
    }
}
