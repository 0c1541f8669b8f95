/*
 * Holds one KontrolleModel in a static property that any code in the process can read or replace.
 */
using LanroRen.Models;

namespace LanroRen.Helpers
{
	public class CheckKontrolle
	{
		public static KontrolleModel Kontrolle { get; set; }
	}
}
