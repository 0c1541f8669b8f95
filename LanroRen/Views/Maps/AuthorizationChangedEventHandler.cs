using System;

namespace LanroRen.Views.Maps
{
    /// <summary>
    /// Delegate to provide the handler for the AuthorizationChanged event raised from System.Services.Location.Geolocator class
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void AuthorizationChangedEventHandler(object sender, EventArgs args);
}
