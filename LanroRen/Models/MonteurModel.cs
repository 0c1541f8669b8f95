/*
 * Plain record implementing IMonteurModel with IdentNummer, name parts and an optional
 * GesperrtDatum, without SQLite attributes.
 */
using System;
using QSShared.Models;

namespace LanroRen.Models
{
    public class MonteurModel : IMonteurModel
    {
        public int ID { get; set; }

        public string IdentNummer { get; set; }

        public string Nachname { get; set; }

        public string Vorname { get; set; }

        public DateTime? GesperrtDatum { get; set; }
    }
}
