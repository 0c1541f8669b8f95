/*
 * Turns a label key, given as the binding parameter, into display text: a client-specific label
 * from the bound collection wins, otherwise the translated key is shown.
 */
using System;
using System.Linq;
using System.Globalization;
using Xamarin.Forms;

using LanroRen.Utilites.Translation;
using LanroRen.Models;

namespace LanroRen.Views.BaustellenkontrolleDetails
{
	public class FieldLabelConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Without a key there is nothing to look up, so the label stays empty.
			if (parameter == null) return "";
			var langString = (string)parameter;
			var trans = TranslationModule.Trans("LanroRen." + langString, langString);

			if (value is System.Collections.Generic.IEnumerable<ClientFieldLabelModel>)
			{
				// Entries without a FieldLabel are skipped; LabelId matches case-insensitively and
				// the first match wins.
				var fieldLabel = ((System.Collections.Generic.IEnumerable<ClientFieldLabelModel>)value)
											.FirstOrDefault(key => key.FieldLabel != null && langString.Equals(key.FieldLabel.LabelId, StringComparison.CurrentCultureIgnoreCase));
				if (fieldLabel != null)
				{
					return fieldLabel.FieldLabelValue;
				}
				return trans;
			}
			return trans;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Returns the key rather than the edited text.
			return parameter;
		}
	}
}
