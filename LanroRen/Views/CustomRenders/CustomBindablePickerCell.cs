/*
 * Cell pairing a label with a Picker over a bindable string list, keeping the picker's selection
 * and Sprache in sync in both directions. Changes to Text, Items or Sprache run Anzeigen, which
 * pushes them into the label and the picker. A choice made by the user writes the chosen string
 * back to Sprache, which binds TwoWay.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace LanroRen.Views.CustomRenders
{
    /// <summary>
    /// Zelle mit Beschriftung und Auswahlliste (Picker) für Texte, z. B. die Sprache.
    /// </summary>
    public class CustomBindablePickerCell : ViewCell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string),
            typeof(CustomBindablePickerCell), null, BindingMode.OneWay, null, (b, o, n) => ((CustomBindablePickerCell)b).Anzeigen());

        public static readonly BindableProperty ItemsProperty = BindableProperty.Create("Items", typeof(List<string>),
            typeof(CustomBindablePickerCell), null, BindingMode.TwoWay, null, (b, o, n) => ((CustomBindablePickerCell)b).Anzeigen());

        public static readonly BindableProperty SpracheProperty = BindableProperty.Create("Sprache", typeof(string),
            typeof(CustomBindablePickerCell), null, BindingMode.TwoWay, null, (b, o, n) => ((CustomBindablePickerCell)b).Anzeigen());

        private readonly Label textLabel;
        private readonly Picker picker;

        public CustomBindablePickerCell()
        {
            textLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            picker = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            picker.SelectedIndexChanged += (sender, e) =>
            {
                // The bounds check skips -1 (nothing selected) and any index past a shorter Items
                // list.
                if (Items != null && picker.SelectedIndex >= 0 && picker.SelectedIndex < Items.Count)
                {
                    // Setting Sprache re-enters Anzeigen; the index then already matches, so
                    // SelectedIndex is not set again and the cycle stops.
                    Sprache = Items[picker.SelectedIndex];
                }
            };
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5),
                Children = { textLabel, picker }
            };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public List<string> Items
        {
            get { return (List<string>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public string Sprache
        {
            get { return (string)GetValue(SpracheProperty); }
            set { SetValue(SpracheProperty, value); }
        }

        private void Anzeigen()
        {
            textLabel.Text = Text;
            picker.Title = Text;
            // ItemsSource is reassigned only for a new list instance; items added to the same list
            // are not picked up here.
            if (picker.ItemsSource != Items)
            {
                picker.ItemsSource = Items;
            }
            // Example: Items [de, en, fr] with Sprache "en" gives index 1. A Sprache that is not
            // in the list gives -1 and leaves the current selection untouched.
            var index = Items == null || Sprache == null ? -1 : Items.IndexOf(Sprache);
            if (index >= 0 && picker.SelectedIndex != index)
            {
                picker.SelectedIndex = index;
            }
        }
    }
}
