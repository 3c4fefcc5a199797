// Stand-in for Syncfusion's SfComboBox (Syncfusion.SfComboBox.XForms): keeps its ItemsSource, the selected item and the Text shown for it (through DisplayMemberPath).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    /// <summary>
    /// A drop-down without a renderer. A host "taps" entry i of the list with
    /// <see cref="SendItemTapped"/>; selecting an item sets <see cref="Text"/> to its display text.
    /// </summary>
    public class SfComboBox : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfComboBox), null);

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox), null);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) =>
                {
                    var box = (SfComboBox)b;
                    box.Text = n == null ? null : box.GetDisplayText(n);
                });

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfComboBox), null, BindingMode.TwoWay);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>Property path read on each item for its text; the item's ToString() when empty.</summary>
        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>The entries of the drop-down, in ItemsSource order.</summary>
        public IReadOnlyList<object> Items => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>The text shown for an item: DisplayMemberPath read on it, or its ToString().</summary>
        public string GetDisplayText(object item)
        {
            object value = item;
            if (!string.IsNullOrEmpty(DisplayMemberPath))
            {
                foreach (var name in DisplayMemberPath.Split('.'))
                {
                    value = value?.GetType().GetProperty(name)?.GetValue(value);
                }
            }

            return value?.ToString();
        }

        /// <summary>What a finger's tap on drop-down entry <paramref name="index"/> does: selects it.</summary>
        public void SendItemTapped(int index)
        {
            var items = Items;
            if (IsEnabled && index >= 0 && index < items.Count)
            {
                SelectedItem = items[index];
            }
        }
    }
}
