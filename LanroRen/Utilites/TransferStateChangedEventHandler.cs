using LanroRen.Utilites;

namespace LanroRen.Utilites
{
    /// <summary>
    /// Eventhandler declaration for transfer method TransferStateChanged 
    /// </summary>
    /// <param name="sender">Calling object</param>
    /// <param name="e">EventObject holding infromation about the transfer state</param>
    public delegate void TransferStateChangedEventHandler(object sender, TransferStateChangedEventArgs e);
}
