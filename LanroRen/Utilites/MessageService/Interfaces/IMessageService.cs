/*
 * Shows a text message as an alert, in a long or a short variant.
 */
namespace LanroRen.Utilites.MessageService.Interfaces
{
    public interface IMessageService
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
