using System;
using Xamarin.Forms.Maps;

namespace LanroRen.Views.Maps
{
	/// <summary>
	/// This interface is intended to make the Xamarin forms Geolocator class compatible with UWP Platform specific Geolocator logic.
	/// Common platform specific Location logic is collected here ION order to share code among platforms.
	/// </summary>
	public interface ILocation
    {
        /// <summary>
        /// Event handler to handle Geolocator state changes on Windows UWP platform
        /// </summary>
        event AuthorizationChangedEventHandler AuthorizationChanged;

        /// <summary>
        /// Used to raise the AuthorizationChanged event when the Geolocator's state has changed (authorisation by the  calling thread is required)
        /// </summary>
        /// <param name="e"></param>
        void OnAuthorizationChanged(EventArgs e);
    }
}
