// Stand-in for Syncfusion's SfSegmentedControl (Syncfusion.Buttons.XForms): keeps its items and which one is selected (by index and by item).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// A row of segments without a renderer. A host "taps" segment i with
    /// <see cref="SendItemTapped"/>; <see cref="SelectedIndex"/> and <see cref="SelectedItem"/>
    /// follow each other.
    /// </summary>
    public class SfSegmentedControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl), null,
                propertyChanged: (b, o, n) =>
                {
                    // A selection that arrived before the items is kept and located in them.
                    var control = (SfSegmentedControl)b;
                    if (control.SelectedItem != null)
                    {
                        control.SyncIndexFromItem();
                    }
                    else
                    {
                        control.SyncItemFromIndex();
                    }
                });

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).SyncItemFromIndex());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfSegmentedControl), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).SyncIndexFromItem());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>The items of <see cref="ItemsSource"/>, in order.</summary>
        public IReadOnlyList<object> Items => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>What a finger's tap on segment <paramref name="index"/> does: selects it.</summary>
        public void SendItemTapped(int index)
        {
            if (IsEnabled && index >= 0 && index < Items.Count)
            {
                SelectedIndex = index;
            }
        }

        private void SyncItemFromIndex()
        {
            var items = Items;
            var index = SelectedIndex;
            var item = index >= 0 && index < items.Count ? items[index] : null;
            if (!Equals(SelectedItem, item))
            {
                SelectedItem = item;
            }
        }

        private void SyncIndexFromItem()
        {
            var index = SelectedItem == null ? -1 : Items.ToList().IndexOf(SelectedItem);
            if (SelectedIndex != index)
            {
                SelectedIndex = index;
            }
        }
    }
}
