/*
 * Flat view of one Kontrolle for a Firma: its id, date, closed flag, BaustellenArt and Ort names,
 * and a PageAddress string; it has no IModel ID.
 */
using System;

namespace QSShared.Models
{
    public interface IFirmaKontrolleModel
    {
        bool AbgeschlossenFlag { get; set; }

        string BaustellenArtBezeichnung { get; set; }

        DateTime KontrolleDatum { get; set; }

        int KontrolleID { get; set; }

        string OrtBezeichnung { get; set; }

        string PageAddress { get; set; }
    }
}
