/*
 * Contract for a service reply: a success flag, message and result string.
 */
namespace QSShared.Models.iOsDTOs
{
    public interface IMdeServiceResultDTO
    {
        string Message { get; set; }

        string Result { get; set; }

        bool Success { get; set; }
    }
}
