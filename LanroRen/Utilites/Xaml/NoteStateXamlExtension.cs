/*
 * Declares an attached NoteState property that stores a NoteState value on any bindable object,
 * with NotSet as the default and one-way binding. Its change callback has no body, so setting the
 * value only stores it, readable through GetNoteState.
 */
using LanroRen.Views.Kontrolle;
using Xamarin.Forms;

namespace LanroRen.Utilites.Xaml
{
    public class NoteStateXamlExtension
    {
        public static readonly BindableProperty NoteStateProperty =
            BindableProperty.CreateAttached(
                "NoteState",
                typeof(NoteState),
                typeof(NoteStateXamlExtension),
                NoteState.NotSet,
                BindingMode.OneWay,
                null, NoteStateChanged);

        public static void SetNoteState(BindableObject attached, NoteState value)
        {
            attached.SetValue(NoteStateProperty, value);
        }

        public static NoteState GetNoteState(BindableObject attached)
        {
            return (NoteState)attached.GetValue(NoteStateProperty);
        }

        /// <summary>
        /// Changes are stored without any further effect.
        /// </summary>
        private static void NoteStateChanged(BindableObject attached, object oldValue, object newValue)
        {
        }
    }
}
