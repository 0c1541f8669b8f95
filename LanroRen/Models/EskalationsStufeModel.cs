/*
 * Maps an escalation level with a name and an integer colour.
 */
using QSShared.Models;
using SQLite;

namespace LanroRen.Models
{
    public class EskalationsStufeModel : IEskalationsStufeModel
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string Bezeichnung { get; set; }
        public int Farbe { get; set; }
    }
}
