/*
 * Declares a context record: user and host names, Right, Version and Database strings, Joined and
 * Updated times, and a Token string.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IContextInfoModel : IModel
    {
        int ID { get; set; }
        string UserName { get; set; }
        string HostName { get; set; }
        string Right { get; set; }
        string Version { get; set; }
        string Database { get; set; }
        /// <summary>
        /// These are plain DateTime values, so the interface fixes no time zone or Kind.
        /// </summary>
        DateTime Joined { get; set; }
        DateTime Updated { get; set; }
        string Token { get; set; }
    }
}
