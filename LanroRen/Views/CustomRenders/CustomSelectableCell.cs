/*
 * Selectable list row that shows its text and a check mark while IstAusgewaehlt is true. A tap
 * sets IstAusgewaehlt, which binds TwoWay, so the selection flows back to the bound source.
 * Changes to Text and IstAusgewaehlt redraw both labels.
 */
using Xamarin.Forms;

namespace LanroRen.Views.CustomRenders
{
    /// <summary>
    /// Zelle einer Auswahlliste: zeigt den Text und ein Häkchen, ein Tippen wählt aus (bei Mehrfachauswahl umschalten).
    /// </summary>
    public class CustomSelectableCell : ViewCell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string),
            typeof(CustomSelectableCell), null, BindingMode.OneWay, null, (b, o, n) => ((CustomSelectableCell)b).Anzeigen());

        public static readonly BindableProperty IstAusgewaehltProperty = BindableProperty.Create("IstAusgewaehlt", typeof(bool),
            typeof(CustomSelectableCell), false, BindingMode.TwoWay, null, (b, o, n) => ((CustomSelectableCell)b).Anzeigen());

        /// <summary>
        /// There is no change callback; this value is only read when the row is tapped.
        /// </summary>
        public static readonly BindableProperty IsMultiSelectProperty = BindableProperty.Create("IsMultiSelect", typeof(bool),
            typeof(CustomSelectableCell), false);

        private readonly Label textLabel;
        private readonly Label auswahlLabel;

        public CustomSelectableCell()
        {
            textLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            auswahlLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5),
                Children = { textLabel, auswahlLabel }
            };
            Tapped += (sender, e) =>
            {
                // With single selection a tap always selects and never deselects, and this cell
                // does not clear other rows. With multiple selection a tap toggles the state.
                IstAusgewaehlt = IsMultiSelect ? !IstAusgewaehlt : true;
            };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IstAusgewaehlt
        {
            get { return (bool)GetValue(IstAusgewaehltProperty); }
            set { SetValue(IstAusgewaehltProperty, value); }
        }

        public bool IsMultiSelect
        {
            get { return (bool)GetValue(IsMultiSelectProperty); }
            set { SetValue(IsMultiSelectProperty, value); }
        }

        private void Anzeigen()
        {
            textLabel.Text = Text;
            // Shows a check mark when selected and empty text otherwise.
            auswahlLabel.Text = IstAusgewaehlt ? "✔" : string.Empty;
        }
    }
}
