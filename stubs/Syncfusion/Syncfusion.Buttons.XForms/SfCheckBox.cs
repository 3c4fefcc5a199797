// Stand-in for Syncfusion's SfCheckBox (Syncfusion.Buttons.XForms): a button whose tap toggles IsChecked and raises StateChanged.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// A check box without a renderer. <see cref="SfButton.SendClicked"/> toggles
    /// <see cref="IsChecked"/> (then raises Clicked and runs Command like any SfButton).
    /// </summary>
    public class SfCheckBox : SfButton
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(SfCheckBox), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfCheckBox)b).OnIsCheckedChanged((bool)n));

        public static readonly BindableProperty CheckedColorProperty =
            BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(SfCheckBox), Color.Default);

        public static readonly BindableProperty UncheckedColorProperty =
            BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(SfCheckBox), Color.Default);

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color CheckedColor
        {
            get => (Color)GetValue(CheckedColorProperty);
            set => SetValue(CheckedColorProperty, value);
        }

        public Color UncheckedColor
        {
            get => (Color)GetValue(UncheckedColorProperty);
            set => SetValue(UncheckedColorProperty, value);
        }

        /// <summary>Raised whenever IsChecked changes, by a tap or by code/binding.</summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;

        protected override void OnClicked()
        {
            IsChecked = !IsChecked;
        }

        protected virtual void OnIsCheckedChanged(bool isChecked)
        {
            StateChanged?.Invoke(this, new StateChangedEventArgs(isChecked));
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }
}
