/*
 * Declares a file attached to an inspection: its InspectionId, a type, content type, size, path,
 * date and raw bytes.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    /// <summary>
    /// The members have no explicit values, so Unknown is 0 and the default, and Signature is 7;
    /// inserting a member shifts every later number.
    /// </summary>
    public enum InspectionAttachmentType
    {
        Unknown,
        File,
        Image,
        Pdf,
        NotificationMail,
        ObjectionMail,
        AdjustmentMail,
        Signature,
    }

    public interface IInspectionAttachmentModel : IModel
    {
        int ID { get; set; }
        int InspectionId { get; set; }
        InspectionAttachmentType Type { get; set; }
        string ContentType { get; set; }
        int FileSize { get; set; }
        string FilePath { get; set; }
        /// <summary>
        /// FileName is read-only, so implementers must supply it themselves.
        /// </summary>
        string FileName { get; }
        DateTime FileDate { get; set; }
        byte[] Content { get; set; }
    }
}
