/*
 * Subclasses the Xamarin.Forms map to raise load, tap and pin-tap events. It also holds location
 * and custom-pin lists. Each public On method wraps its arguments in event args and passes them to
 * a protected virtual raiser, which invokes the event only when a handler is attached.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Maps;
using LanroRen.Models;
using LanroRen.Views.Maps;

namespace LanroRen.Views.CustomRenders
{
    public class CustomMap : Map
    {
        public event EventHandler<TapEventArgs> Tap;
        public event EventHandler Load;
        public event PinTapEventHandler PinTap;

        public List<Location> LocationStore { get; set; }
        /// <summary>
        /// Starts as an empty list, so pins can be added without a null check; LocationStore has no
        /// initializer and starts null.
        /// </summary>
        public List<CustomPin> CustomPins { get; set; } = new List<CustomPin>();
        public int AuftraggeberID { get; set; }
        public CustomMap()
        {
        }
        public CustomMap(MapSpan region) : base(region)
        {
        }

        public void OnLoad()
        {
            OnLoad(EventArgs.Empty);
        }

        /// <summary>
        /// setPositionPin defaults to true and is passed unchanged to handlers in TapEventArgs.
        /// </summary>
        public void OnTap(Position coordinate, bool setPositionPin=true)
        {
            OnTap(new TapEventArgs() { Position = coordinate, SetPositionPin=setPositionPin});
        }

        public void OnPinTap(Pin pin)
        {
            OnPinTap(new PinTapEventArgs() { Pin = pin });
        }

        public void OnPinTap(Position pos)
        {
            // Wraps the bare position in a new Pin, so PinTap handlers always receive a Pin.
            OnPinTap(new PinTapEventArgs() { Pin = new Pin {Position = pos} });
        }

        public void OnPropertyChanged()
        {
            // An empty property name tells bindings that every property may have changed.
            OnPropertyChanged("");
        }

        protected virtual void OnLoad(EventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = Load;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnTap(TapEventArgs e)
        {
            Tap?.Invoke(this, e);
        }

        protected virtual void OnPinTap(PinTapEventArgs e)
        {
            PinTap?.Invoke(this, e);
        }


    }

    public class TapEventArgs : EventArgs
    {
        public Position Position { get; set; }

        public bool SetPositionPin { get; set; }
    }

    public class PinTapEventArgs : EventArgs
    {
        public Pin Pin { get; set; }
    }
}
