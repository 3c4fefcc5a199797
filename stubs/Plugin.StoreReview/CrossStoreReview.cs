// Stand-in for Plugin.StoreReview's CrossStoreReview: prints which store page it would open and records it.
using System;
using System.Collections.Generic;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        void OpenStoreListing(string appId);
        void OpenStoreReviewPage(string appId);
    }

    public static class CrossStoreReview
    {
        static readonly Lazy<IStoreReview> current = new Lazy<IStoreReview>(() => new PrintingStoreReview());

        public static IStoreReview Current => current.Value;

        // Every page asked for, as printed, oldest first (for tests).
        public static List<string> Opened { get; } = new List<string>();
    }

    sealed class PrintingStoreReview : IStoreReview
    {
        public void OpenStoreListing(string appId) => Open($"[store] open listing {appId}");

        public void OpenStoreReviewPage(string appId) => Open($"[store] open review page {appId}");

        static void Open(string line)
        {
            lock (CrossStoreReview.Opened)
                CrossStoreReview.Opened.Add(line);
            Console.Out.WriteLine(line);
        }
    }
}
