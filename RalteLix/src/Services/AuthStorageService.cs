/*
 * Keeps the auth code under AuthCode and the signed-in user as JSON under UserInfo in
 * Xamarin.Essentials Preferences. Setters and Clear return false instead of throwing; the getters
 * fall back to an empty code or a null user when nothing is stored.
 */
using RalteLix.Common.Models.Tx;
using RalteLix.Services.Interfaces;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;

namespace RalteLix.Services
{
    public class AuthStorageService : IAuthStorage
    {
        public bool Clear()
        {
            try
            {
                // Preferences.Clear removes every key in the app's default preferences, not only
                // the two this class writes.
                Preferences.Clear();
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string GetAuthCode()
        {
            return Preferences.Get("AuthCode", string.Empty);
        }

        public User GetUserDetails()
        {
            var userInfo = Preferences.Get("UserInfo", string.Empty);

            if (string.IsNullOrEmpty(userInfo))
            {
                return null;
            }

            User user = JsonConvert.DeserializeObject<User>(userInfo);

            return user;
        }

        public bool SetAuthCode(string code)
        {
            try
            {
                Preferences.Set("AuthCode", code);

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SetUserDetails(User usr)
        {
            try
            {
                // Written with Newtonsoft defaults, and GetUserDetails reads it back with the same
                // library.
                var serialisedData = JsonConvert.SerializeObject(usr);

                Preferences.Set("UserInfo", serialisedData);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
