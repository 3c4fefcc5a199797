// Stand-in for Syncfusion's SfRating (Syncfusion.SfRating.XForms): keeps Value out of ItemCount stars, raises ValueChanged, and lets a tap on a star set the value unless ReadOnly.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    /// <summary>
    /// A star rating without a renderer. A host "taps" star i (0-based) with
    /// <see cref="SendItemTapped"/>, which sets <see cref="Value"/> to i + 1.
    /// </summary>
    public class SfRating : View
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRating), 0d, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfRating)b).ValueChanged?.Invoke(b, new ValueEventArgs((double)n)));

        public static readonly BindableProperty ItemCountProperty =
            BindableProperty.Create(nameof(ItemCount), typeof(int), typeof(SfRating), 5);

        public static readonly BindableProperty ItemSizeProperty =
            BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfRating), 50d);

        public static readonly BindableProperty PrecisionProperty =
            BindableProperty.Create(nameof(Precision), typeof(Precision), typeof(SfRating), Precision.Standard);

        public static readonly BindableProperty ReadOnlyProperty =
            BindableProperty.Create(nameof(ReadOnly), typeof(bool), typeof(SfRating), false);

        public static readonly BindableProperty RatingSettingsProperty =
            BindableProperty.Create(nameof(RatingSettings), typeof(SfRatingSettings), typeof(SfRating), null);

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int ItemCount
        {
            get => (int)GetValue(ItemCountProperty);
            set => SetValue(ItemCountProperty, value);
        }

        /// <summary>
        /// ItemSize is only stored in this stub, which draws nothing; the real control sizes each
        /// star by it.
        /// </summary>
        public double ItemSize
        {
            get => (double)GetValue(ItemSizeProperty);
            set => SetValue(ItemSizeProperty, value);
        }

        /// <summary>How finely the shown stars follow Value (whole, half or exact stars).</summary>
        public Precision Precision
        {
            get => (Precision)GetValue(PrecisionProperty);
            set => SetValue(PrecisionProperty, value);
        }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public SfRatingSettings RatingSettings
        {
            get => (SfRatingSettings)GetValue(RatingSettingsProperty);
            set => SetValue(RatingSettingsProperty, value);
        }

        /// <summary>Value rounded as the stars would show it under <see cref="Precision"/>.</summary>
        public double DisplayedValue
        {
            get
            {
                switch (Precision)
                {
                    case Precision.Half:
                        return Math.Round(Value * 2, MidpointRounding.AwayFromZero) / 2;
                    case Precision.Exact:
                        return Value;
                    default:
                        return Math.Round(Value, MidpointRounding.AwayFromZero);
                }
            }
        }

        public event EventHandler<ValueEventArgs> ValueChanged;

        /// <summary>What a finger's tap on star <paramref name="index"/> (0-based) does: Value = index + 1, unless ReadOnly or disabled.</summary>
        public void SendItemTapped(int index)
        {
            if (!ReadOnly && IsEnabled && index >= 0 && index < ItemCount)
            {
                Value = index + 1;
            }
        }
    }

    public enum Precision
    {
        Standard,
        Half,
        Exact
    }

    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    /// <summary>The star colours, kept as values.</summary>
    public class SfRatingSettings : BindableObject
    {
        public static readonly BindableProperty RatedFillProperty =
            BindableProperty.Create(nameof(RatedFill), typeof(Color), typeof(SfRatingSettings), Color.Default);

        public static readonly BindableProperty RatedStrokeProperty =
            BindableProperty.Create(nameof(RatedStroke), typeof(Color), typeof(SfRatingSettings), Color.Default);

        public static readonly BindableProperty UnRatedStrokeProperty =
            BindableProperty.Create(nameof(UnRatedStroke), typeof(Color), typeof(SfRatingSettings), Color.Default);

        public Color RatedFill
        {
            get => (Color)GetValue(RatedFillProperty);
            set => SetValue(RatedFillProperty, value);
        }

        public Color RatedStroke
        {
            get => (Color)GetValue(RatedStrokeProperty);
            set => SetValue(RatedStrokeProperty, value);
        }

        public Color UnRatedStroke
        {
            get => (Color)GetValue(UnRatedStrokeProperty);
            set => SetValue(UnRatedStrokeProperty, value);
        }
    }
}
