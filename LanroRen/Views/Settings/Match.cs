/*
 * Plain holder for a password, username and web service URL.
 */
namespace LanroRen.Views.Settings 
{
    public class Match 
    {
        public string Passwd { get; set; }
        public string UserName { get; set; }
        public string WebServiceURL { get; set; }
    }
}
