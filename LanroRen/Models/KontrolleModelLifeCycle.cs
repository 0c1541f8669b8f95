namespace LanroRen.Models
{
    /// <summary>
    /// Lifecycle Enumaration for KontrolleModel
    /// </summary>
    public enum KontrolleModelLifeCycle
    {
        /// <summary>
        /// Current CheckTotal has been recently created
        /// </summary>
        New = 0,
        /// <summary>
        /// CheckTotal has been transferred and accept by the local server
        /// but not by the remote server
        /// </summary>
        Transferred_Local = 1,

        /// <summary>
        /// CheckTotal has been transferred and accepted by the local as well as the remote server
        /// </summary>
        Transferred_Server = 2,
        
        /// <summary>
        /// If any value is send to a getter is NotSet
        /// </summary>
        Other = 3
    }
}
