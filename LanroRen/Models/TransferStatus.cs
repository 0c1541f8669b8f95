namespace LanroRen.Models
{
    /// <summary>
    /// Enumerable to declare the transfer states of the class CheckTotal
    /// </summary>
    public static class TransferStatus
    {
        /// <summary>
        /// Constant declares the state of CheckTotal as Newlly created.
        /// </summary>
        public const string TRANSFER_NEW_KEY = "NEW";

        /// <summary>
        /// Constant declares the state of CheckTotal as transfer has been started
        /// </summary>
        public const string TRANSFER_STARTED_KEY = "IN_TRANSFER";

        /// <summary>
        /// Constant declares the state of CheckTotal as transfer succeeded
        /// </summary>
        public const string TRANSFER_SUCCEEDED_KEY = "TRANSFERRED";

        /// <summary>
        /// Constant declares the state of CheckTotal as transfer failed
        /// </summary>
        public const string TRANSFER_FAILED_KEY = "TRANSFER_FAILED";

        /// <summary>
        /// Key for a cancelled transfer. All keys are plain strings, so matching is exact and
        /// case-sensitive; changing a value changes what gets written and compared.
        /// </summary>
        public const string TRANSFER_CANCELATION_KEY = "TRANSFER_CANCELATION";
    }
}
