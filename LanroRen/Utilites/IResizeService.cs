namespace LanroRen.Utilites
{
    /// <summary>
    /// COMMON INTERFACE TO RESIZE MAIN WINDOW OF APP
    /// </summary>
    public interface IResizeService
    {
        /// <summary>
        /// Implemented per platform; takes no size, so the target size is platform-defined.
        /// </summary>
        void ResizeMainWindow();
    }
}
