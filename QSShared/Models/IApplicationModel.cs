/*
 * Declares an application record: a Name, a Guid AppId, an AppKey string, an AuthScheme name and
 * two int max ages.
 */
using System;
using QSShared.Interfaces;

namespace QSShared.Models
{
    public interface IApplicationModel : IModel
    {
        /// <summary>
        /// Redeclaring ID hides IModel.ID; one public int ID property on an implementing class
        /// satisfies both.
        /// </summary>
        int ID { get; set; }
        string Name { get; set; }
        Guid AppId { get; set; }
        string AppKey { get; set; }
        string AuthScheme { get; set; }
        int RequestMaxAge { get; set; }
        int UserTokenMaxAge { get; set; }
    }
}
