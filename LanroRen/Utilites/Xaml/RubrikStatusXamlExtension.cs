/*
 * Declares an attached RubrikStatus property that stores a RubrikStatus value on any bindable
 * object, with Unfinished as the default and one-way binding. Its change callback has no body, so
 * setting the value only stores it, readable through GetRubrikStatus.
 */
using LanroRen.Views.Kontrolle;
using Xamarin.Forms;

namespace LanroRen.Utilites.Xaml
{
    public class RubrikStatusXamlExtension
    {
        public static readonly BindableProperty RubrikStatusProperty =
            BindableProperty.CreateAttached(
                "RubrikStatus",
                typeof(RubrikStatus),
                typeof(RubrikStatusXamlExtension),
                RubrikStatus.Unfinished,
                BindingMode.OneWay,
                null, RubrikStatusChanged);

        public static void SetRubrikStatus(BindableObject attached, RubrikStatus value)
        {
            attached.SetValue(RubrikStatusProperty, value);
        }

        public static RubrikStatus GetRubrikStatus(BindableObject attached)
        {
            return (RubrikStatus)attached.GetValue(RubrikStatusProperty);
        }

        /// <summary>
        /// Changes are stored without any further effect.
        /// </summary>
        private static void RubrikStatusChanged(BindableObject attached, object oldValue, object newValue)
        {
        }
    }
}
