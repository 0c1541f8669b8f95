namespace LanroRen.Models
{
    /// <summary>
    /// Not a SQLite model; it declares no key or table attributes.
    /// </summary>
    public class UpdatePasswordModel
    {
        /// <summary>
        /// Gets or sets the new password. 
        /// </summary>
        public string NewPassword { get; set; }

        /// <summary>
        /// Gets or sets the old password.
        /// </summary>
        public string OldPassword { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatePasswordModel"/> class.
        /// </summary>
        /// <param name="pwNew1">
        /// The pw new 1.
        /// </param>
        /// <param name="pwOld">
        /// The pw old.
        /// </param>
        /// <param name="username">
        /// The username.
        /// </param>
        public UpdatePasswordModel(string pwNew1, string pwOld, string username)
        {
            // Each null argument becomes an empty string, so no property is null after
            // construction; the public setters can still assign null later.
            this.NewPassword = pwNew1 ?? string.Empty;
            this.OldPassword = pwOld ?? string.Empty;
            this.Username = username ?? string.Empty;
        }
    }
}
