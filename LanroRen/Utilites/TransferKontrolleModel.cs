/*
 * Extends KontrolleModel with raw image bytes: a dictionary of named images plus two single images
 * carried alongside the inherited fields.
 */
using LanroRen.Models;
using System.Collections.Generic;

namespace LanroRen.Utilites
{
    internal class TransferKontrolleModel : KontrolleModel
    {
        public Dictionary<string, byte[]> Images { get; set; }
        public byte[] QSBild { get; set; }
        public byte[] AVBild { get; set; }
    }
}
