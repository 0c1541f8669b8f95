using System;
using Xamarin.Forms;

namespace LanroRen.Views.Kontrolle
{
    /// <summary>
    ///     Notiz und Fotos eines Kriteriums bearbeiten.
    /// </summary>
    public partial class NoteView : ContentPage
    {
        public NoteView(KriteriumNoteViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            // Read-only notes lose the photo button, so no photos can be added.
            if (!viewModel.Edit)
            {
                ToolbarItems.Remove(fotoToolbarItem);
            }
        }

        /// <summary>
        /// Exceptions from FotoHinzufuegen are not caught in this async void handler.
        /// </summary>
        private async void Foto_Clicked(object sender, EventArgs e)
        {
            await ((KriteriumNoteViewModel)BindingContext).FotoHinzufuegen();
        }
    }
}
