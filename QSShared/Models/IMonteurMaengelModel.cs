/*
 * Links a MonteurID to a MaengelID with a Bemerkung and an optional AbgebautDatum.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IMonteurMaengelModel : IModel
    {
        int ID { get; set; }
        int MonteurID { get; set; }
        int MaengelID { get; set; }
        string Bemerkung { get; set; }
        DateTime? AbgebautDatum { get; set; }
    }
}
