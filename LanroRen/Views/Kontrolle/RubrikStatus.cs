namespace LanroRen.Views.Kontrolle
{
    /// <summary>
    /// Possible Rubrik state representations in the UI
    /// </summary>
    public enum RubrikStatus
    {
        /// <summary>
        /// indicates that there are Kriteria with no value set
        /// </summary>
        Unfinished,

        /// <summary>
        /// indicates there are no Kriteria in the Rubrik
        /// </summary>
        FinishedEmpty,

        /// <summary>
        /// All Kriteria are set and none is OK
        /// </summary>
        FinishedFails,

        /// <summary>
        /// All Kriteria are set and some are OK
        /// </summary>
        FinishedOk
    }
}
