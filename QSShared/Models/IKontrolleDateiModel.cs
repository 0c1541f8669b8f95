/*
 * Describes a file by Id, Name, a long Groesse and a required Datum, plus a read-only GroesseText
 * that the implementer supplies.
 */
using System;

namespace QSShared.Models
{
    public interface IKontrolleDateiModel
    {
        int Id { get; set; }

        string Name { get; set; }

        long Groesse { get; set; }

        string GroesseText { get; }

        DateTime Datum { get; set; }
    }
}
