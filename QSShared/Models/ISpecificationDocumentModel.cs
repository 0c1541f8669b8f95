/*
 * Declares a document file for each AuftraggeberId and LanguageId, with name, content type, date,
 * int size and raw bytes.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface ISpecificationDocumentModel : IModel
    {
        int ID { get; set; }
        int LanguageId { get; set; }
        string FileName { get; set; }
        int AuftraggeberId { get; set; }
        string ContentType { get; set; }
        DateTime FileDate { get; set; }
        /// <summary>
        /// FileSize is not tied by the interface to the length of Content.
        /// </summary>
        int FileSize { get; set; }
        byte[] Content { get; set; }
    }
}
