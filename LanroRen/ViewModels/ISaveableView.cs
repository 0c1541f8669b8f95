using System;

namespace LanroRen.ViewModels
{
    /// <summary>
    /// Views implementing this expose SaveEvent as a handler for save requests.
    /// </summary>
    public interface ISaveableView
    {
        /// <summary>
        /// Event raised when user want to save some data within the View
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SaveEvent(object sender, EventArgs e);
    }
}
