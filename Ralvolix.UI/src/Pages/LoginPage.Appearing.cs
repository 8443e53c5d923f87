using System;
using Ralvolix.UI.Controls;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Validation;
using Ralvolix.Core.ViewModels.Login;
using Ralvolix.UI.Extensions;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace Ralvolix.UI.Pages
{
	public partial class LoginPage : MvxContentPage<LoginViewModel>
	{
		protected override void OnAppearing()
		{
			base.OnAppearing();
			NavigationPage.SetHasNavigationBar(this, false);

#if RELEASE
            UsernameEntry.Entry.SetSenstiveContent();
            PasswordEntry.Entry.SetSenstiveContent();
#endif
		}
	}
}
