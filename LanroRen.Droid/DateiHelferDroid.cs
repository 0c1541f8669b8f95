/*
 * File helper for IDateiHelfer. DateiExistiert, ErhalteLokalenDateiPfad and DateiLoeschen resolve
 * names against the personal folder. StreamErstellen and DateiUmbenennen pass their arguments to
 * File unchanged, so they expect full paths.
 */
using LanroRen.Data.Interfaces;
using System; 
using System.IO; 
using Xamarin.Forms;
using Environment = System.Environment; 

[assembly: Dependency (typeof(LanroRen.Droid.DateiHelfer))]
namespace LanroRen.Droid
{
	public class DateiHelfer : IDateiHelfer
	{
		public bool DateiExistiert (string dateiName)
		{
			string path = System.IO.Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.Personal), dateiName);
			return File.Exists(path);
		}

		public Stream StreamErstellen (string dateiName)
		{
			return File.Create(dateiName);
		}

		public string ErhalteLokalenDateiPfad(string dateiName)
		{
			return System.IO.Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.Personal), dateiName);
		}

		/// <summary>
		/// Returns true also when the file did not exist, and false only if the check or the delete
		/// throws.
		/// </summary>
		public bool DateiLoeschen(string filename)
		{
			try
			{
				if (DateiExistiert(filename))
				{
					var path = ErhalteLokalenDateiPfad(filename);
					File.Delete(path);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}

		}

		/// <summary>
		/// Any exception, such as a missing source or an existing target, becomes false.
		/// </summary>
		public bool DateiUmbenennen(string oldFileName, string newFileName)
		{
			try
			{
				File.Move(oldFileName, newFileName);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
