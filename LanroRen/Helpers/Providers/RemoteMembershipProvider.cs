/*
 * Declares plain data classes for membership and role work, grouped into result and input regions:
 * role and user name lists, role deletion, password and security question changes, account
 * confirmation, user and account creation, user deletion and password reset. Every class has only
 * auto-implemented public properties, with no constructors and no validation. Every reference
 * property therefore starts as null and every bool as false until a caller sets it, and any checks
 * on these values must happen wherever the models are consumed.
 */
using LanroRen.PasswordManager;

namespace LanroRen.Helpers.Providers
{
    #region Result Classes

    public class UsernamesAndRoleNamesModel
    {
        public string[] RoleNames { get; set; }
        public string[] Usernames { get; set; }
    }

    #endregion

    #region input classes

    public class DeleteRoleModel
    {
        public string RoleName { get; set; }
        public bool ThrowOnPopulatedRole { get; set; }
    }

    public class ChangePasswordModel
    {
        public string NewPassword { get; set; }
        public string OldPassword { get; set; }
        public string Username { get; set; }
    }

    public class ChangePasswordQuestionAndAnswerModel
    {
        public string NewPasswordAnswer { get; set; }
        public string NewPasswordQuestion { get; set; }
        public string Password { get; set; }
        public string Username { get; set; }
    }

    public class ConfirmAccountModel
    {
        public string AccountConfirmationToken { get; set; }
        public string Username { get; set; }
    }

    public class CreateAccountModel
    {
        public string Password { get; set; }
        public bool RequireConfirmationToken { get; set; }
        public string Username { get; set; }
    }

    public class CreateUserModel
    {
        public string Email { get; set; }
        public bool IsApproved { get; set; }
        public string Password { get; set; }
        public string PasswordAnswer { get; set; }
        public string PasswordQuestion { get; set; }
        /// <summary>
        /// Typed as object, so a key of any type can be carried, with value types boxed.
        /// </summary>
        public object ProviderUserKey { get; set; }
        public string Username { get; set; }
    }

    public class CreateUserResultModel
    {
        #region Properties

        public RemoteMembershipUser User { get; set; }

        #endregion
    }

    public class CreateUserAndAccountModel
    {
        public string Password { get; set; }
        public bool RequireConfirmation { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Any IDictionary implementation, or null, can be assigned here, and nothing in this class
        /// copies it.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, object> Values { get; set; }
    }

    public class CreateUserAndAccountResultModel
    {
        #region Properties

        public string ConfirmationToken { get; set; }

        #endregion
    }

    public class DeleteUserModel
    {
        public bool DeleteAllRelatedData { get; set; }
        public string Username { get; set; }
    }

    public class ResetPasswordModel
    {
        public string Answer { get; set; }
        public string Username { get; set; }
    }

    #endregion
}
