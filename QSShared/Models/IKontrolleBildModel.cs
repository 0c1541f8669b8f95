/*
 * Describes a picture by Id, Name, a long Groesse and an optional Datum; it uses Id rather than ID
 * and does not inherit IModel.
 */
using System;

namespace QSShared.Models
{
    public interface IKontrolleBildModel
    {
        int Id { get; set; }

        string Name { get; set; }

        long Groesse { get; set; }

        DateTime? Datum { get; set; }
    }
}
