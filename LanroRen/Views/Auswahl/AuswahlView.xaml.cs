/*
 * Shows IModelAuswahl items for picking one or several entries, grouped by the first letter of
 * Bezeichnung and filterable by a search text. Each constructor marks the preselected items by ID,
 * builds the grouped collection into the static auswahlItemsStore and hands it to an
 * AuswahlViewModel that becomes the BindingContext. The view model reports search text changes
 * back through SearchTextChanged, and the handler here swaps the shown groups for a filtered copy
 * or the full store. In single mode, a tap that leaves an item selected closes the page through
 * the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;

using LanroRen.Models.Interfaces;
using LanroRen.Utilites.Extensions;

namespace LanroRen.Views.Auswahl
{
    public partial class AuswahlView : ContentPage
    {
        /// <summary>
        /// Only the multiple-selection constructor sets this; the single-selection one leaves it
        /// false, so taps reset the other items and close the page.
        /// </summary>
        private bool hatMehrfachAuswahl;

        /// <summary>
        /// Full grouped list of the most recently constructed view; being static, all instances
        /// share it, so opening a new view replaces what an earlier one filters and scans.
        /// </summary>
        private static ObservableCollection<Gruppierung<IModelAuswahl>> auswahlItemsStore
        {
            get;
            set;
        }

        /// <summary>
        /// entry for a multiple selection
        /// </summary>
        public AuswahlView(List<IModelAuswahl> liste, List<IModelAuswahl> ausgewaehlteItems, string titel)
        {
            InitializeComponent();

            // Preselection matches by ID, not by reference, so the passed items may be other
            // instances; items in liste without a match keep their current IstAusgewaehlt value.
            if (ausgewaehlteItems != null)
            {
                foreach (var ausgewaehlt in ausgewaehlteItems)
                {
                    foreach (var item in liste)
                    {
                        if (item.ID == ausgewaehlt.ID)
                        {
                            item.IstAusgewaehlt = true;
                        }
                    }
                }
            }

            hatMehrfachAuswahl = true;

            // Sorting before grouping puts the groups in alphabetical order, since GroupBy keeps
            // the order in which keys first appear; e.g. Bernd, Anna, Axel become group A (Anna,
            // Axel) and then group B (Bernd).
            auswahlItemsStore = liste
                .OrderBy(x => x.Bezeichnung)
                .GroupBy(x => x.Bezeichnung.Substring(0, 1).ToUpper())
                .ZuListGruppierung(true);

            var viewModel = new AuswahlViewModel()
            {
                Navigation = this.Navigation,
                AuswahlItems = auswahlItemsStore,
                AusgewaehlteItems = ausgewaehlteItems,
                HatMehrfachAuswahl = true,
                Titel = titel
            };
            // The view model raises this from its SearchText setter, so setting SearchText filters
            // the list here.
            viewModel.SearchTextChanged += SearchBar_TextChanged;
            BindingContext = viewModel;
        }

        /// <summary>
        /// entry for a single selection
        /// </summary>
        public AuswahlView(List<IModelAuswahl> liste, IModelAuswahl ausgewaehltesItem, string titel)
        {
            InitializeComponent();
            // Single mode removes all toolbar items; the page closes from lvFirmen_ItemTapped
            // instead.
            ToolbarItems.Clear();

            if (ausgewaehltesItem != null)
            {
                foreach (var item in liste)
                {
                    if (item.ID == ausgewaehltesItem.ID)
                    {
                        item.IstAusgewaehlt = true;
                    }
                }
            }

            auswahlItemsStore = liste
                .OrderBy(x => x.Bezeichnung)
                .GroupBy(x => x.Bezeichnung.Substring(0, 1).ToUpper())
                .ZuListGruppierung(true);

            var viewModel = new AuswahlViewModel()
            {
                Navigation = this.Navigation,
                AuswahlItems = auswahlItemsStore,
                AusgewaehltesItem = ausgewaehltesItem,
                HatMehrfachAuswahl = hatMehrfachAuswahl,
                Titel = titel
            };
            viewModel.SearchTextChanged += SearchBar_TextChanged;
            BindingContext = viewModel;
        }

        /// <summary>
        /// In single mode, every other selected item is reset, so at most one stays selected. If
        /// the tapped item is then selected, the view model's Close collects it and pops the page.
        /// </summary>
        private void lvFirmen_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                ((ListView)sender).SelectedItem = null;

                if (!hatMehrfachAuswahl)
                {
                    foreach (var gruppe in auswahlItemsStore)
                    {
                        foreach (var item in gruppe)
                        {
                            if (item.ID != ((IModelAuswahl)e.Item).ID && item.IstAusgewaehlt)
                            {
                                item.IstAusgewaehlt = false;
                            }
                        }
                    }

                    if ((e.Item as IModelAuswahl).IstAusgewaehlt)
                    {
                        (BindingContext as AuswahlViewModel).Close(null);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Empty or whitespace text restores the full store. Otherwise each item whose Bezeichnung
        /// contains the text, ignoring case, goes into a new group that carries the original's
        /// Titel, Uebertragen and Index, and groups left empty are dropped. E.g. "er" on A (Anna)
        /// and B (Bernd) keeps only B with Bernd.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                (BindingContext as AuswahlViewModel).AuswahlItems = auswahlItemsStore;
                return;
            }

            // Items are added by reference, so selection changes made while filtered also show in
            // auswahlItemsStore and in the view model's full list.
            var gefiltert = new ObservableCollection<Gruppierung<IModelAuswahl>>();
            foreach (var gruppe in auswahlItemsStore)
            {
                var neueGruppe = new Gruppierung<IModelAuswahl>();
                foreach (var item in gruppe)
                {
                    if (item.Bezeichnung.Contains(e.NewTextValue, StringComparison.OrdinalIgnoreCase))
                    {
                        neueGruppe.Add(item);
                    }
                }

                if (neueGruppe.Count > 0)
                {
                    neueGruppe.Titel = gruppe.Titel;
                    neueGruppe.Uebertragen = gruppe.Uebertragen;
                    neueGruppe.Index = gruppe.Index;
                    gefiltert.Add(neueGruppe);
                }
            }

            (BindingContext as AuswahlViewModel).AuswahlItems = gefiltert;
        }
    }
}
