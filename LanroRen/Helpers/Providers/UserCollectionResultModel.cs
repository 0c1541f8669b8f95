/*
 * Holds only a total record count for a user query.
 */
namespace LanroRen.Helpers.Providers
{
    public class UserCollectionResultModel
    {
        public int TotalRecords { get; set; }
    }
}
