// Stand-in for Syncfusion's SfRadioButton (Syncfusion.Buttons.XForms): a tap checks it, and checking it unchecks the other buttons of its group.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// A radio button without a renderer. <see cref="SfButton.SendClicked"/> checks it (a checked
    /// one stays checked). Buttons that share a <see cref="GroupKey"/> are exclusive; buttons
    /// without a key are exclusive with their key-less siblings in the same parent layout.
    /// </summary>
    public class SfRadioButton : SfCheckBox
    {
        public static readonly BindableProperty GroupKeyProperty =
            BindableProperty.Create(nameof(GroupKey), typeof(SfRadioGroupKey), typeof(SfRadioButton), null,
                propertyChanged: (b, o, n) =>
                {
                    var button = (SfRadioButton)b;
                    (o as SfRadioGroupKey)?.Members.Remove(button);
                    (n as SfRadioGroupKey)?.Members.Add(button);
                    if (button.IsChecked)
                    {
                        button.UncheckOthers();
                    }
                });

        public SfRadioGroupKey GroupKey
        {
            get => (SfRadioGroupKey)GetValue(GroupKeyProperty);
            set => SetValue(GroupKeyProperty, value);
        }

        protected override void OnClicked()
        {
            IsChecked = true;
        }

        protected override void OnIsCheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                UncheckOthers();
            }

            base.OnIsCheckedChanged(isChecked);
        }

        private void UncheckOthers()
        {
            IEnumerable<SfRadioButton> group;
            if (GroupKey != null)
            {
                group = GroupKey.Members.ToList();
            }
            else if (Parent is Layout<View> layout)
            {
                group = layout.Children.OfType<SfRadioButton>().Where(r => r.GroupKey == null).ToList();
            }
            else
            {
                return;
            }

            foreach (var other in group)
            {
                if (other != this && other.IsChecked)
                {
                    other.IsChecked = false;
                }
            }
        }
    }
}
