using System;
using System.Linq;
using System.Threading.Tasks;
using LanroRen.Models;
using LanroRen.ViewModels;
using Xamarin.Forms;

namespace LanroRen.Views.Kontrolle
{
    public partial class KontrolleView
    {
        private KontrolleModel _kontrolle;

        public KontrolleView(KontrolleModel kontrolle)
        {
            InitializeComponent();

            _kontrolle = kontrolle;
            // CreateView and SaveEvent cast BindingContext back, so they depend on it being this
            // view model.
            BindingContext = new KontrolleViewModel(kontrolle);
        }

        /// <summary>
        /// A tap opens the rubric's detail page, a phone layout on phones and the regular one
        /// otherwise, pushed onto the application's main page navigation rather than this page's.
        /// </summary>
        void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var rubrik = e.Item as RubrikViewModel;

	        ContentPage detailView = null;

            if (Device.Idiom == TargetIdiom.Phone)
            {
	            detailView = new KontrolleDetailViewPhone(rubrik);
            }
            else
            {
	            detailView = new KontrolleDetailView(rubrik);
            }

	        if ("UWP" == Device.RuntimePlatform)
	        {
				Application.Current.MainPage.Navigation.PushAsync(detailView);
			} else
	        {
				Application.Current.MainPage.Navigation.PushAsync(detailView);
			}
        }


        /// <summary>
        ///     Erstellt die Detailansicht der Rubrik, zu der das Kriterium gehört.
        /// </summary>
        public Task<Page> CreateView(KontrolleKriteriumModel kriterium)
        {
            var viewModel = (KontrolleViewModel)BindingContext;
            var result = new TaskCompletionSource<Page>();
            // Flattens all groups and picks the rubric whose model ID matches the criterion's
            // rubric ID; First throws if none matches.
            KontrolleViewModel.LoadingFinishedDelegate fertig = () =>
            {
                var rubrik = viewModel.GruppeList.SelectMany(g => g).First(r => r.KontrolleRubrikModel.ID == kriterium.KontrolleRubrikID);
                // TrySetResult keeps a second loading notification from throwing on an already
                // completed task.
                result.TrySetResult(Device.Idiom == TargetIdiom.Phone ? new KontrolleDetailViewPhone(rubrik) : (Page)new KontrolleDetailView(rubrik));
            };
            // A non-null GruppeList counts as loaded, so the page is built at once; otherwise
            // creation waits for the view model's loading event.
            if (viewModel.GruppeList != null)
            {
                fertig();
            }
            else
            {
                viewModel.OnLoadingFinished += fertig;
            }
            return result.Task;
        }

        void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        /// <summary>
        /// Forwards saving to the view model, which must implement ISaveableViewModel.
        /// </summary>
        public void SaveEvent(object sender, EventArgs e)
        {
            (BindingContext as ISaveableViewModel).SaveEvent(sender, e);
        }
    }
}
