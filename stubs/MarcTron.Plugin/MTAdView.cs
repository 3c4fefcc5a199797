// Stand-in for MarcTron's banner ad view (MarcTron.Plugin.Controls.MTAdView): shows nothing; prints and records each ad unit it is asked to show.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MarcTron.Plugin.Controls
{
    public class MTAdView : View
    {
        public static readonly BindableProperty AdsIdProperty =
            BindableProperty.Create(nameof(AdsId), typeof(string), typeof(MTAdView), null, propertyChanged: OnAdsIdChanged);

        public string AdsId
        {
            get => (string)GetValue(AdsIdProperty);
            set => SetValue(AdsIdProperty, value);
        }

        // Every ad unit requested, as printed, oldest first (for tests).
        public static List<string> Requests { get; } = new List<string>();

        static void OnAdsIdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (string.IsNullOrEmpty(newValue as string))
                return;
            var line = $"[ads] banner {newValue}";
            lock (Requests)
                Requests.Add(line);
            Console.Out.WriteLine(line);
        }
    }
}
