namespace LanroRen.Models
{
    using System;

    using QSShared.Models;

    using SQLite;

    using QSShared.Interfaces;

    /// <summary>
    /// The UserToken.
    /// </summary>
    public class UserTokenModel : IUserTokenModel
    {
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the UserId.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// Gets or sets the ApplicationId.
        /// </summary>
        public int ApplicationID { get; set; }

        /// <summary>
        /// Gets or sets the ClientId.
        /// </summary>
        public int ClientID { get; set; }


        /// <summary>
        /// Gets or sets the TokenId.
        /// </summary>
        public Guid TokenId { get; set; }

        /// <summary>
        /// Gets or sets the TokenKey.
        /// </summary>
        public string TokenKey { get; set; }

        /// <summary>
        /// Gets or sets the ExpiryDateTime.
        /// </summary>
        public DateTime ExpiryDateTime { get; set; }
    }
}
