namespace LanroRen.Views.Popups
{
    /// <summary>
    ///     Inhalt eines Bestätigungs-Popups.
    /// </summary>
    public class PopUpModel
    {
        /// <summary>
        /// Instances serve as the BindingContext of ConfirmPopupView, and the popup XAML binds to
        /// these property names.
        /// </summary>
        public string Title { get; set; }

        public string Inhalt { get; set; }
    }
}
