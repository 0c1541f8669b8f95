using LanroRen.Utilites;

namespace LanroRen.Utilites
{
    /// <summary>
    /// Eventhandler declaration for transfer method TransferSateChanged 
    /// </summary>
    /// <param name="sender">Calling object</param>
    /// <param name="e">EventObject holding infromation about the transfer state</param>
    public delegate void TransferSateChangedEventHandler(object sender, TransferSateChangedEventArgs e);
}
