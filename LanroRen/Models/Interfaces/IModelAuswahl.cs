using QSShared.Interfaces;

namespace LanroRen.Models.Interfaces
{
	/// <summary>
	/// Interface einer Entität, die eine Liste mit anderen Entitäten enthält, und diese nach und nach gefüllt wird.
	/// </summary>
	public interface IModelAuswahl : IModel
	{
		string Bezeichnung { get; set; }
		/// <summary>
		/// Marks whether this entry is currently selected in the filled list.
		/// </summary>
		bool IstAusgewaehlt { get; set; }
	}
}
