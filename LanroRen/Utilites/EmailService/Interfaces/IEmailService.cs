using LanroRen.Models;
using System.Collections.Generic;

namespace LanroRen.Utilites.EmailService.Interfaces
{
    /// <summary>
    /// Interface of an abstract email service
    /// </summary>
    public interface IEmailService
    {
        /// <summary>
        /// Creates an extended json email with a list of email adresses and a list of a group of attachments
        /// </summary>
        /// <param name="emailAddresses">Email addresses the email is being created for</param>
        /// <param name="attachment">List of the checklists to transfer</param>
        /// <param name="jsonAttachmentExtendet">List of files holding the json representation of checklists to transfer</param>
        void CreateEmail(List<string> emailAddresses, List<KontrolleModel> attachment, List<KontrolleModel> jsonAttachmentExtendet);

        /// <summary>
        /// Creates an extended json email with a list of local backup of teh lanroren app
        /// </summary>
        /// <param name="emailAddresses">Email addresses the email is being created for</param>
        /// <param name="attachments">the file attachments to send as email</param>
        void CreateEmail(List<string> emailAddresses, params LocalBackupModel[] attachments);
    }
}
