/*
 * Declares a Monteur with a string IdentNummer, first and last names, and an optional
 * GesperrtDatum.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IMonteurModel : IModel
    {
        int ID { get; set; }
        string IdentNummer { get; set; }
        string Nachname { get; set; }
        string Vorname { get; set; }
        DateTime? GesperrtDatum { get; set; }
    }
}
