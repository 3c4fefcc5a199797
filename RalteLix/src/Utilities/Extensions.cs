/*
 * Extension helpers for collections, competition types and dates.
 */
using RalteLix.Common.Models.Tx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalteLix.Utilities
{
    public static class Extensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerableList)
        {
            // A null source yields null rather than an empty collection.
            return enumerableList == null ? null : new ObservableCollection<T>(enumerableList);
        }

        public static string AsString(this CompetitionType type)
        {
            // Only Cup and Friendly have their own text; every other value, including undefined
            // ones, reads as "League".
            return type switch
            {
                CompetitionType.Cup => "Cup",
                CompetitionType.Friendly => "Friendly",
                _ => "League",
            };
        }

        /// <summary>
        /// Months are added before days, so 31 Jan 2023 with months 1 and flexDays 2 first becomes
        /// 28 Feb and then 2 Mar.
        /// </summary>
        public static DateTime AddSubTime(this DateTime dateTime, int months, int flexDays)
        {
            return dateTime.AddMonths(months).AddDays(flexDays);
        }
    }
}
