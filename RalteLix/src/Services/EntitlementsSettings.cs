/*
 * Persists entitlement flags and the subscription expiry date in Xamarin.Essentials Preferences,
 * all under the shared container named "Entitlements". Clear therefore removes every value this
 * class stores and nothing else.
 */
using RalteLix.Common.Communication;
using RalteLix.Services.Interfaces;
using Xamarin.Essentials;
using System;

namespace RalteLix.Services
{
    public class EntitlementsSettings : IEntitlementsSettings
    {
        const string entitlements_key = "Entitlements";

        /// <summary>
        /// Reports failure as false instead of throwing when the platform store cannot be cleared.
        /// </summary>
        public bool Clear()
        {
            try
            {
                Preferences.Clear(entitlements_key);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /* Check sub status */
        public bool GetCheckSubStatus()
        {
            return Preferences.Get("CheckSubStatus", false, entitlements_key);
        }

        public bool GetHasPurchasedSub()
        {
            return Preferences.Get("HasPurchasedSub", false, entitlements_key);
        }

        public bool GetHasTippedSub()
        {
            return Preferences.Get("HasTippedSub", false, entitlements_key);
        }

        public DateTime GetSubExpirationDate()
        {
            // An unset date comes back as default(DateTime), which is DateTime.MinValue. The
            // boolean getters above likewise default to false.
            return Preferences.Get("SubExpirationDate", new DateTime(), entitlements_key);
        }

        public void SetCheckSubStatus(bool value)
        {
            Preferences.Set("CheckSubStatus", value, entitlements_key);
        }

        public void SetHasPurchasedSub(bool value)
        {
            Preferences.Set("HasPurchasedSub", value, entitlements_key);
        }

        public void SetHasTippedSub(bool value)
        {
            Preferences.Set("HasTippedSub", value, entitlements_key);
        }

        public void SetSubExpirationDate(DateTime value)
        {
            Preferences.Set("SubExpirationDate", value, entitlements_key);
        }
    }
}
