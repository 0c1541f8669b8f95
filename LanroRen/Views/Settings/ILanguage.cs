namespace LanroRen.Views.Settings
{
    /// <summary>
    /// Interface to provide a directly executed change of app language
    /// </summary>
    public interface ILanguage
    {
        /// <summary>
        /// Changes the language of the platform
        /// </summary>
        /// <param name="languageKey">Culture Info code of a given language</param>
        void Change(string[] languageKey);
    }
}
