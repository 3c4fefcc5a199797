namespace RalteLix.Common.Communication
{
    using System;

    /// <summary>
    /// A keyed cache: entries are added with a lifetime, read back as a type, checked for expiry,
    /// or cleared.
    /// </summary>
    public interface ICacheService
    {
        bool IsExpired(string key);

        void Add(string key, object data, TimeSpan expireIn);

        T Get<T>(string key);

        void EmptyAll();
    }
}
