namespace LanroRen.Utilites
{
    /// <summary>
    /// Ergebnis einer Plausibilitätsprüfung oder einer Übertragung.
    /// </summary>
    public class CheckResult
    {
        /// <summary>
        /// All members stay false or null until the producer sets them.
        /// </summary>
        public bool CheckIsOK { get; set; }

        public string Message { get; set; }

        public bool ConfigurationUpdateNeeded { get; set; }

        public string TransferStatus { get; set; }
    }
}
