/*
 * Declares stored subscription flags and an expiry date, each with a getter and a setter, plus
 * Clear, which reports success as a bool.
 */
using System;

namespace RalteLix.Services.Interfaces
{
    public interface IEntitlementsSettings
    {
        bool Clear();

        bool GetCheckSubStatus();

        bool GetHasPurchasedSub();

        bool GetHasTippedSub();

        DateTime GetSubExpirationDate();

        void SetCheckSubStatus(bool value);

        void SetHasPurchasedSub(bool value);

        void SetHasTippedSub(bool value);

        void SetSubExpirationDate(DateTime value);
    }
}
