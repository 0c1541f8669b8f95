/*
 * Event data for transfer-state handlers, holding a progress value, a state text and the related
 * control record.
 */
using System;
using LanroRen.Models;

namespace LanroRen.Utilites
{
    public class TransferStateChangedEventArgs : EventArgs
    {

        public double TransferStateInPersent
        { get; set; }

        public int KontrolleID { get; set; }

        public string TransferState { get; set; }



        /// <summary>
        /// The internal setter lets only code in this assembly assign the model; handlers can only
        /// read it.
        /// </summary>
        public KontrolleModel Kontrolle { get; internal set; }
    }
}
