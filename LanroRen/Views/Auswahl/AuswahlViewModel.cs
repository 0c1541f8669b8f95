/*
 * Holds the state a selection page binds to: title, search text, the multiple-selection flag and
 * the grouped items on show. The first collection given to AuswahlItems is kept as the full list,
 * so later filtered collections only change what is shown. Close, reached from UebertragenCommand
 * or from the view, gathers every selected item from that full list, raises SelectedEvent so the
 * caller can read the result, and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using LanroRen.Models.Interfaces;
using LanroRen.Utilites.Extensions;
using LanroRen.ViewModels;

namespace LanroRen.Views.Auswahl
{
    public class AuswahlViewModel : BasisViewModel
    {

        #region Felder
        private IModelAuswahl ausgewaehltesItem;
        private IEnumerable<IModelAuswahl> ausgewaehlteItems;
        private ObservableCollection<Gruppierung<IModelAuswahl>> auswahlItems;
        /// <summary>
        /// Close scans this collection, so items hidden by the current search still count as
        /// selected.
        /// </summary>
        private ObservableCollection<Gruppierung<IModelAuswahl>> auswahlItemsVollstaendig;
        private string titel;
        private string searchText;
        private bool hatMehrfachAuswahl;
        #endregion

        /// <summary>
        /// Raised by Close after AusgewaehltesItem and AusgewaehlteItems are filled and before the
        /// page is popped.
        /// </summary>
        public event EventHandler<EventArgs> SelectedEvent;

        /// <summary>
        /// Raised by the SearchText setter with the old and new text; the page does the filtering.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> SearchTextChanged;

        public AuswahlViewModel()
        {
            UebertragenCommand = new Command(() =>
            {
                Close(null);
            });
        }

        /// <summary>
        /// AusgewaehltesItem ends as the last selected item in group order: with A (Anna) and B
        /// (Bernd) both selected it is Bernd, while AusgewaehlteItems holds both. If nothing is
        /// selected, the list is empty and AusgewaehltesItem keeps its earlier value. Navigation
        /// must be set before this runs.
        /// </summary>
        public void Close(object sender)
        {
            var ausgewaehlte = new List<IModelAuswahl>();
            foreach (var gruppe in auswahlItemsVollstaendig)
            {
                foreach (var item in gruppe)
                {
                    if (item.IstAusgewaehlt)
                    {
                        AusgewaehltesItem = item;
                        ausgewaehlte.Add(item);
                    }
                }
            }
            AusgewaehlteItems = ausgewaehlte;

            try
            {
                if (SelectedEvent != null)
                    SelectedEvent(this, new EventArgs());
            }
            catch (Exception)
            {
                throw;
            }

            Navigation.PopAsync();
        }

        public ObservableCollection<Gruppierung<IModelAuswahl>> AuswahlItems
        {
            get
            {
                return auswahlItems;
            }
            set
            {
                // The ?? keeps only the first non-null value, so neither filtered results nor the
                // restored store replace it later.
                auswahlItemsVollstaendig = auswahlItemsVollstaendig ?? value;
                SetzeEigenschaft(ref auswahlItems, value);
            }
        }

        public Command UebertragenCommand
        {
            get;
            private set;
        }

        public Command Tapped
        {
            get;
            private set;
        }

        public string Titel
        {
            get
            {
                return titel;
            }
            set
            {
                SetzeEigenschaft(ref titel, value);
            }
        }

        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                // The event fires before the field is stored, so handlers see the previous text as
                // OldTextValue and the incoming one as NewTextValue.
                if (SearchTextChanged != null)
                    SearchTextChanged(this, new TextChangedEventArgs(searchText, value));
                SetzeEigenschaft(ref searchText, value);
            }
        }

        public bool HatMehrfachAuswahl
        {
            get
            {
                return hatMehrfachAuswahl;
            }
            set
            {
                SetzeEigenschaft(ref hatMehrfachAuswahl, value);
            }
        }

        public IModelAuswahl AusgewaehltesItem
        {
            get
            {
                return ausgewaehltesItem;
            }
            set
            {
                SetzeEigenschaft(ref ausgewaehltesItem, value);
            }
        }

        public IEnumerable<IModelAuswahl> AusgewaehlteItems
        {
            get
            {
                return ausgewaehlteItems;
            }
            set
            {
                SetzeEigenschaft(ref ausgewaehlteItems, value);
            }
        }

        public INavigation Navigation
        {
            get;
            set;
        }
    }
}
