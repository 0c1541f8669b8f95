using LanroRen.Models;

namespace LanroRen.Views.CustomRenders
{
    /// <summary>
    /// Delegate to handle a pin tap event on the map
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void PinTapEventHandler(object sender, PinTapEventArgs e);
}
