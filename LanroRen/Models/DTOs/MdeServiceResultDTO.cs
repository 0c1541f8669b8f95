/*
 * Holds a service reply as a message, a result string and a success flag, all of which are set
 * after the empty constructor runs.
 */
using QSShared.Models.iOsDTOs;

namespace LanroRen.Models.DTOs
{
    public class MdeServiceResultDTO : IMdeServiceResultDTO
    {
        public MdeServiceResultDTO()
        {

        }
        public string Message { get; set; }

        public string Result { get; set; }

        public bool Success { get; set; }
    }
}
