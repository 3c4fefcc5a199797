/*
 * Names the cache keys for follow counts and lists, visits, the user feed and clubs by region,
 * grouped into nested structs that hold only static string properties. AsIEnumerable gathers all
 * six so a caller can go through every key at once; a new key has to be added there as well or it
 * is left out.
 */
using System.Collections.Generic;

namespace RalteLix.Services
{
    public static class CacheKeys
    {
        public static IEnumerable<string> AsIEnumerable()
        {
            return new[] {Follow.FollowedByCount, Follow.FollowingCount, Follow.Follows, Visit.Visits, Feed.UserFeed, Clubs.AllClubsByRegion};
        }

        public struct Follow
        {
            public static string FollowedByCount => "FollowedByCount";
            public static string FollowingCount => "FollowingCount";
            public static string Follows => "Follows";
        }

        public struct Visit
        {
            public static string Visits => "Visits";
        }

        public struct Feed
        {
            public static string UserFeed => "UserFeed";
        }

        public struct Clubs
        {
            public static string AllClubsByRegion => "AllClubsByRegion";
        }
    }
}
