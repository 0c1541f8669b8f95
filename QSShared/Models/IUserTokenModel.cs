/*
 * Declares a token for a user, application and client: a Guid TokenId, a TokenKey string and an
 * ExpiryDateTime.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IUserTokenModel : IModel
    {
        int ID { get; set; }
        int UserID { get; set; }
        int ApplicationID { get; set; }
        int ClientID { get; set; }
        Guid TokenId { get; set; }
        string TokenKey { get; set; }
        /// <summary>
        /// This is a plain DateTime, so the interface fixes no time zone.
        /// </summary>
        DateTime ExpiryDateTime { get; set; }
    }
}
