/*
 * Cell with a label and a replaceable CustomEntry input whose text syncs TwoWay with Eingabe,
 * optionally capped at EntryCharLimit characters. Anzeigen pushes Text, Eingabe and the enabled
 * state into the controls whenever Text, Eingabe, EntryEnabled, the cell's IsEnabled or the entry
 * itself changes. Entry_PropertyChanged carries typed text back to Eingabe. The entry is enabled
 * only while both EntryEnabled and the cell's IsEnabled are true.
 */
using Xamarin.Forms;

namespace LanroRen.Views.CustomRenders
{
    /// <summary>
    /// Zelle mit Beschriftung und Eingabefeld (CustomEntryElement), optional mit begrenzter Zeichenzahl.
    /// </summary>
    public class CustomEntryCell : ViewCell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string),
            typeof(CustomEntryCell), null, BindingMode.OneWay, null, (b, o, n) => ((CustomEntryCell)b).Anzeigen());

        public static readonly BindableProperty EingabeProperty = BindableProperty.Create("Eingabe", typeof(string),
            typeof(CustomEntryCell), null, BindingMode.TwoWay, null, (b, o, n) => ((CustomEntryCell)b).Anzeigen());

        public static readonly BindableProperty EntryEnabledProperty = BindableProperty.Create("EntryEnabled", typeof(bool),
            typeof(CustomEntryCell), true, BindingMode.OneWay, null, (b, o, n) => ((CustomEntryCell)b).Anzeigen());

        /// <summary>
        /// There is no callback, so changing the limit does not trim text already entered; a value
        /// of 0 or less means no limit.
        /// </summary>
        public static readonly BindableProperty EntryCharLimitProperty = BindableProperty.Create("EntryCharLimit", typeof(int),
            typeof(CustomEntryCell), 0);

        private readonly StackLayout layout;
        private readonly Label textLabel;
        private CustomEntry customEntryElement;

        public CustomEntryCell()
        {
            textLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5),
                Children = { textLabel }
            };
            View = layout;
            // Assigned through the setter so the entry is added to the layout and its handler
            // attached; this needs layout to exist first.
            CustomEntryElement = new CustomEntry { HorizontalOptions = LayoutOptions.FillAndExpand };
            // The cell's IsEnabled has no callback here, so its changes are watched to refresh the
            // entry's enabled state.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == IsEnabledProperty.PropertyName)
                {
                    Anzeigen();
                }
            };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Eingabe
        {
            get { return (string)GetValue(EingabeProperty); }
            set { SetValue(EingabeProperty, value); }
        }

        public bool EntryEnabled
        {
            get { return (bool)GetValue(EntryEnabledProperty); }
            set { SetValue(EntryEnabledProperty, value); }
        }

        public int EntryCharLimit
        {
            get { return (int)GetValue(EntryCharLimitProperty); }
            set { SetValue(EntryCharLimitProperty, value); }
        }

        public CustomEntry CustomEntryElement
        {
            get { return customEntryElement; }
            set
            {
                // Detaches the old entry's handler and removes it from the layout, so a replaced
                // entry no longer feeds Eingabe.
                if (customEntryElement != null)
                {
                    customEntryElement.PropertyChanged -= Entry_PropertyChanged;
                    layout.Children.Remove(customEntryElement);
                }
                customEntryElement = value;
                if (customEntryElement != null)
                {
                    layout.Children.Add(customEntryElement);
                    customEntryElement.PropertyChanged += Entry_PropertyChanged;
                }
                Anzeigen();
            }
        }

        private void Entry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != Entry.TextProperty.PropertyName)
            {
                return;
            }
            var text = customEntryElement.Text;
            // Over-long text is cut and the method returns; the cut assignment raises this handler
            // again, which then passes the shortened text to Eingabe. E.g. limit 5 with typed
            // "abcdef" becomes "abcde".
            if (EntryCharLimit > 0 && text != null && text.Length > EntryCharLimit)
            {
                customEntryElement.Text = text.Substring(0, EntryCharLimit);
                return;
            }
            if (text != Eingabe)
            {
                Eingabe = text;
            }
        }

        private void Anzeigen()
        {
            textLabel.Text = Text;
            if (customEntryElement != null)
            {
                // Equal text is skipped, so an update to Eingabe does not write the same text back
                // into the entry and restart the handler chain.
                if (customEntryElement.Text != Eingabe)
                {
                    customEntryElement.Text = Eingabe;
                }
                customEntryElement.IsEnabled = EntryEnabled && IsEnabled;
            }
        }
    }
}
