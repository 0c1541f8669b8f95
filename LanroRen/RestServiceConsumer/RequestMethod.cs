namespace LanroRen.RestServiceConsumer
{
    /// <summary>
    /// Enummeration to provide details on the HTTP method of RESTful requests to the backend
    /// </summary>
    public enum RequestMethod
    {
        /// <summary>
        /// Represents the Hyper Text Transfer Protocol Methood DELETE
        /// </summary>
        Delete,

        /// <summary>
        /// Represents the Hyper Text Transfer Protocol Method GET
        /// </summary>
        Get,

        /// <summary>
        /// Represents the Hyper Text Transfer Protocol Method POST
        /// </summary>
        Post,

        /// <summary>
        /// Represents the Hyper Text Transfer Protocol Method PUT
        /// </summary>
        Put
    }
}
