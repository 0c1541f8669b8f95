/*
 * Bindable list cell that shows a label text on the left and the current selection text on the
 * right, and on tap hands itself to a bound command. Changes to Text and Auswahl redraw both
 * labels. Liste, AusgewaehltesItem, AusgewaehlteItems and HatMehrfachAuswahl are only stored on
 * the cell, so the command receives them through the cell passed as its parameter. Margin and
 * BackgroundColor are forwarded to the inner layout.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using LanroRen.Models.Interfaces;

namespace LanroRen.Views.CustomRenders
{
    /// <summary>
    /// Zelle mit Beschriftung und ausgewähltem Wert; ein Tippen führt den Command mit der Zelle selbst als Parameter aus.
    /// </summary>
    public class CustomAuswahlCell : ViewCell
    {
        /// <summary>
        /// The property-changed callback redraws both labels whenever Text changes; AuswahlProperty
        /// below does the same for the selection text.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string),
            typeof(CustomAuswahlCell), null, BindingMode.OneWay, null, (b, o, n) => ((CustomAuswahlCell)b).Anzeigen());

        public static readonly BindableProperty AuswahlProperty = BindableProperty.Create("Auswahl", typeof(string),
            typeof(CustomAuswahlCell), null, BindingMode.OneWay, null, (b, o, n) => ((CustomAuswahlCell)b).Anzeigen());

        /// <summary>
        /// There is no change callback from here on: the list, the selected item or items and
        /// HatMehrfachAuswahl have no effect on what the cell shows.
        /// </summary>
        public static readonly BindableProperty ListeProperty = BindableProperty.Create("Liste", typeof(IEnumerable<IModelAuswahl>),
            typeof(CustomAuswahlCell), null);

        /// <summary>
        /// Declared TwoWay, so a command that writes a selection into the cell pushes it back to
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty AusgewaehltesItemProperty = BindableProperty.Create("AusgewaehltesItem", typeof(IModelAuswahl),
            typeof(CustomAuswahlCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty AusgewaehlteItemsProperty = BindableProperty.Create("AusgewaehlteItems", typeof(IEnumerable<IModelAuswahl>),
            typeof(CustomAuswahlCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty HatMehrfachAuswahlProperty = BindableProperty.Create("HatMehrfachAuswahl", typeof(bool),
            typeof(CustomAuswahlCell), false);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand),
            typeof(CustomAuswahlCell), null);

        private readonly StackLayout layout;
        private readonly Label textLabel;
        private readonly Label auswahlLabel;

        public CustomAuswahlCell()
        {
            textLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            auswahlLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5),
                Children = { textLabel, auswahlLabel }
            };
            View = layout;
            // A tap runs Command only while the cell is enabled and a command is set. The
            // parameter is the cell itself, so the command can read Liste and write
            // AusgewaehltesItem or AusgewaehlteItems.
            Tapped += (sender, e) =>
            {
                if (IsEnabled && Command != null)
                {
                    Command.Execute(this);
                }
            };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Auswahl
        {
            get { return (string)GetValue(AuswahlProperty); }
            set { SetValue(AuswahlProperty, value); }
        }

        public IEnumerable<IModelAuswahl> Liste
        {
            // Never returns null: an unset Liste reads as a new empty list on every access, and
            // that list is not stored in the property.
            get { return (IEnumerable<IModelAuswahl>)GetValue(ListeProperty) ?? new List<IModelAuswahl>(); }
            set { SetValue(ListeProperty, value); }
        }

        public IModelAuswahl AusgewaehltesItem
        {
            get { return (IModelAuswahl)GetValue(AusgewaehltesItemProperty); }
            set { SetValue(AusgewaehltesItemProperty, value); }
        }

        public IEnumerable<IModelAuswahl> AusgewaehlteItems
        {
            get { return (IEnumerable<IModelAuswahl>)GetValue(AusgewaehlteItemsProperty); }
            set { SetValue(AusgewaehlteItemsProperty, value); }
        }

        public bool HatMehrfachAuswahl
        {
            get { return (bool)GetValue(HatMehrfachAuswahlProperty); }
            set { SetValue(HatMehrfachAuswahlProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Margin maps onto the layout's Padding, which defaults to 10 horizontal and 5 vertical.
        /// </summary>
        public Thickness Margin
        {
            get { return layout.Padding; }
            set { layout.Padding = value; }
        }

        public Color BackgroundColor
        {
            get { return layout.BackgroundColor; }
            set { layout.BackgroundColor = value; }
        }

        /// <summary>
        /// Copies both current values into the labels; it runs from the Text and Auswahl change
        /// callbacks.
        /// </summary>
        private void Anzeigen()
        {
            textLabel.Text = Text;
            auswahlLabel.Text = Auswahl;
        }
    }
}
