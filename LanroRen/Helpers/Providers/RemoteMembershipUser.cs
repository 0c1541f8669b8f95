/*
 * Holds a remote account's identity, e-mail, approval, lockout, online and activity-date fields as
 * overridable properties.
 */
using System;

namespace LanroRen.Helpers.Providers
{
    public class RemoteMembershipUser
    {
        public virtual string UserName { get; set; }
        /// <summary>
        /// Typed as object, so the key's concrete type is whatever the caller assigns.
        /// </summary>
        public virtual object ProviderUserKey { get; set; }
        public virtual string Email { get; set; }
        public virtual string PasswordQuestion { get; set; }
        public virtual string Comment { get; set; }
        public virtual bool IsApproved { get; set; }
        public virtual bool IsLockedOut { get; set; }
        public virtual DateTime LastLockoutDate { get; set; }
        public virtual DateTime CreationDate { get; set; }
        public virtual DateTime LastLoginDate { get; set; }
        public virtual DateTime LastActivityDate { get; set; }
        public virtual DateTime LastPasswordChangedDate { get; set; }
        public virtual bool IsOnline { get; set; }
        /// <summary>
        /// The text form is just the user name, so it is null when UserName is unset.
        /// </summary>
        public override string ToString()
        {
            return UserName;
        }
        public virtual string ProviderName { get; set; }
    }
}
