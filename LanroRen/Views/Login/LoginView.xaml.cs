/*
 * Login page code-behind that shows an embedded logo and chains focus: completing the web service
 * field focuses the user field, then password.
 */
using LanroRen.Utilites.Xaml;
using System;
using Xamarin.Forms;

namespace LanroRen.Views.Login
{
	public partial class LoginView : ContentPage
	{
		public LoginView()
		{
			InitializeComponent();
			// The name is resolved in the assembly that contains App, so the image must be
			// embedded there.
			lewlogo.Source = ImageSource.FromResource("LanroRen.Images.VELNOREL_Logox2.png", typeof(App));
		}

		public void entryWebService_Completed(object sender, EventArgs f)
		{
			entryUser.Focus();
		}

		public void entryUser_Completed(object sender, EventArgs e)
		{
			entryPass.Focus();
		}
	}
}
