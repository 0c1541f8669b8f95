using System;
using System.Linq;

namespace LanroRen.ViewModels
{
    /// <summary>
    /// Can be used for ViewModels to achieve saving from ContentsPage
    /// </summary>
    public interface ISaveableViewModel
    {
        /// <summary>
        /// Same signature as ISaveableView.SaveEvent, so a view can forward its event directly.
        /// </summary>
        void SaveEvent(object sender, EventArgs e);
    }
}
