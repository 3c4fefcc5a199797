/*
 * Turns the device address book into a list of Friend records, and also handles the contact
 * permission, SMS invites and server-side contact search. UserContacts checks the read permission
 * and normalises each phone number through SanitizedNumber into a "+<country code><national
 * number>" form. It then sends the distinct numbers to the API to learn which belong to active
 * users. A contact whose number the server knows is replaced by the server's Friend; any other
 * keeps only its name and number. SanitizedNumber reads numbers without an international prefix
 * using Authentication.CurrentUser.RegionCode, so a signed-in user is needed.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Caching.Memory;
using Plugin.ContactService;
using Plugin.ContactService.Shared;
using PhoneNumbers;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using TinyMessenger;

namespace RalteLix.Services
{
    public class ContactsService : ServiceBase, IContactsService
    {
        private readonly PhoneNumberUtil phoneNumberUtil = PhoneNumberUtil.GetInstance();

        public ContactsService(INavigationService navigation,
            IMemoryCache cache,
            ICacheService offlineCache,
            IErrorService error,
            INetworkService network,
            IAuthenticationService authentication,
            IApiClientFactory apiClientFactory,
            ITinyMessengerHub messaging)
            : base(navigation, cache, offlineCache, error, network, authentication, apiClientFactory, messaging)
        {
        }

        public async Task<List<Friend>> UserContacts(bool forceRefresh)
        {
            try
            {
                // This only checks the permission and never prompts. Without it the caller gets
                // null rather than an empty list, so null means "no access or failure".
                if (await this.CanAccessPhoneContacts() == false)
                {
                    return null;
                }

                IList<Contact> phoneContacts = await CrossContactService.Current.GetContactListAsync();

                foreach (Contact pc in phoneContacts)
                {
                    // The try is per contact, so a number that cannot be split or parsed only
                    // clears that contact's number instead of aborting the whole import.
                    try
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            if (pc.Number == null)
                                continue;
                            // On iOS the stored number is taken from the third ':' segment, up to the
                            // first ',', after the '='. A value in any other shape throws, and that
                            // contact's number is then cleared so it is skipped.
                            var numberParts = pc.Number.Split(':')[2].Split(',')[0].Split('=');
                            pc.Number = numberParts[1];
                        }

                        // Numbers that are empty, not mobile or unparseable end up null, either
                        // here or in the catch, and the filters below drop them.
                        pc.Number = this.SanitizedNumber(pc.Number);
                    }
                    catch (Exception)
                    {
                        pc.Number = null;
                    }
                }

                // Empty numbers are removed and duplicates collapsed, so each number is sent to
                // the server once even when several contacts share it.
                List<string> contactNumbers = phoneContacts.Select(i => i.Number).Where(i => string.IsNullOrEmpty(i) == false).Distinct().ToList();

                List<Friend> usersFromContacts = await Api.GetApiClient().CheckActiveFriends(contactNumbers, Authentication.CurrentUser.Id);
                // The lookup is keyed by TelephoneNumber, so server numbers match only if they use
                // the same sanitized format. A duplicate number in the reply makes ToDictionary
                // throw, and the outer catch then returns null.
                Dictionary<string, Friend> currentFriends = usersFromContacts.ToDictionary(c => c.TelephoneNumber);

                // Contacts keep their device order. Two contacts with the same registered number
                // both map to the same server Friend object.
                return phoneContacts
                    .Where(pc => string.IsNullOrEmpty(pc.Number) == false)
                    .Select(pc =>
                    {
                        if (currentFriends.ContainsKey(pc.Number) == false)
                        {
                            return
                                new Friend
                                {
                                    FullName = pc.Name,
                                    TelephoneNumber = pc.Number
                                };
                        }

                        return currentFriends[pc.Number];
                    })
                    .ToList();
            }
            catch (Exception ex)
            {
                // Any failure, including an API error or a missing current user, is reported to
                // App Center and yields null.
                Crashes.TrackError(ex);
                return null;
            }
        }

        public async Task<bool> RequestAccessPhoneContacts()
        {
            // The permission call runs on the main thread. Only Granted gives true; Denied,
            // Restricted and Unknown all give false.
            PermissionStatus status = await MainThread.InvokeOnMainThreadAsync(async () => { return await Permissions.RequestAsync<Permissions.ContactsRead>(); });

            return (status == PermissionStatus.Granted);
        }

        public async Task<bool> CanAccessPhoneContacts()
        {
            PermissionStatus status = await MainThread.InvokeOnMainThreadAsync(async () => { return await Permissions.CheckStatusAsync<Permissions.ContactsRead>(); });
            return (status == PermissionStatus.Granted);
        }

        /// <summary>
        /// Example: if "07700 900123" parses to country code 44 and national number 7700900123 and
        /// is classified as MOBILE, the result is "+447700900123"; the trunk zero is lost because
        /// NationalNumber is numeric. Only numbers typed exactly MOBILE pass, so
        /// FIXED_LINE_OR_MOBILE and other types return null, and Parse throws on text it cannot
        /// read.
        /// </summary>
        public string SanitizedNumber(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            PhoneNumber phoneNumber = this.phoneNumberUtil.Parse(input, Authentication.CurrentUser.RegionCode);

            PhoneNumberType pnt = this.phoneNumberUtil.GetNumberType(phoneNumber);
            if (pnt != PhoneNumberType.MOBILE)
            {
                return null;
            }

            return $"+{phoneNumber.CountryCode}{ phoneNumber.NationalNumber}";
        }

        /// <summary>
        /// Returns false on every call and does no check of its own.
        /// </summary>
        public bool UserContactsAvailable()
        {
            return false;
        }

        public async Task<bool> InviteFriend(string number)
        {
            try
            {
                const string message = "I'm using ralteLix to track which football grounds i've visited - join here http://www.app.example/?app";

                // The recipient is the sanitized number, so a parse failure lands in the general
                // catch and returns false. True only means the composer call returned.
                await Sms.ComposeAsync(new SmsMessage(message, this.SanitizedNumber(number)));
                Analytics.TrackEvent("Clicked invite");
                return true;
            }
            catch (FeatureNotSupportedException ex)
            {
                Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return false;
        }

        public async Task<List<Friend>> SearchContacts(bool forceRefresh, string filter, int skip, int take)
        {
            // Filtering and paging happen on the server; skip and take are passed through
            // unchanged.
            return await Api.GetApiClient().ContactSearch(Authentication.CurrentUser.Id, filter, skip, take);   
        }
    }
}
