namespace LanroRen.Models
{
    /// <summary>
    /// Enumeration to hold information of the current app compat type.
    /// Used to determine compatibility with the host-server
    /// </summary>
    public enum CompatTypes
    {
        /// <summary>
        /// App to user is up-to-date
        /// </summary>
        upToDate,

        /// <summary>
        /// App to user is not up-to-date
        /// </summary>
        oldRevision,

        /// <summary>
        /// App to user is not up-to-date and the major build version has changed.
        /// Try to download or wait for a new valide product version.
        /// </summary>
        oldBuild,

        /// <summary>
        /// App to user is up to date but server intentionally denies access
        /// </summary>
        oldVersion
    }
}
