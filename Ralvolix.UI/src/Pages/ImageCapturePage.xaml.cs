/*
 * Shows the abort and expired popups when the bound view model raises the matching interaction
 * requests. OnViewModelSet binds both interaction properties, and each setter hooks a handler that
 * reveals a popup plus the shared overlay. The popup buttons get new commands that hide both and
 * hand the user's answer back through the request's callback. The hardware back button runs the
 * view model's back command instead.
 */
using System;
using Ralvolix.Core.ViewModels.ImageCapture;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
	[MvxContentPagePresentation]
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageCapturePage
	{
		IMvxInteraction<Action<bool>> _abortInteraction;
		public IMvxInteraction<Action<bool>> AbortInteraction
		{
			get => _abortInteraction;
			// SetInteraction moves the request handler from the old interaction to the new one, so
			// a rebinding keeps one live subscription.
			set => this.SetInteraction(ref _abortInteraction, value, AbortInteractionRequest);
		}
		
		IMvxInteraction<Action> _expiredInteraction;
		public IMvxInteraction<Action> ExpiredInteraction
		{
			get => _expiredInteraction;
			set => this.SetInteraction(ref _expiredInteraction, value, ExpiredInteractionRequest);
		}
		
		void ExpiredInteractionRequest(object sender, MvxValueEventArgs<Action> e)
		{
			ExpiredPopup.IsVisible = true;
			Overlay.IsVisible = true;
			// The command is replaced on every request, so confirming answers the latest callback.
			ExpiredPopupConfirm.Command = new Command(() =>
			{
				ExpiredPopup.IsVisible = false;
				Overlay.IsVisible = false;
				e.Value
					.Invoke();
			});
		}
		
		void AbortInteractionRequest(object sender, MvxValueEventArgs<Action<bool>> e)
		{
			AbortPopup.IsVisible = true;
			Overlay.IsVisible = true;
			AbortPopupCancel.Command = new Command(() =>
			{
				AbortPopup.IsVisible = false;
				Overlay.IsVisible = false;
				// Cancel reports false and confirm reports true.
				e.Value
					.Invoke(false);
			});
			AbortPopupConfirm.Command = new Command(() =>
			{
				AbortPopup.IsVisible = false;
				Overlay.IsVisible = false;
				e.Value
					.Invoke(true);
			});
		}
		
		public ImageCapturePage()
		{
			InitializeComponent ();
		}
		
		protected override bool OnBackButtonPressed()
		{
			ViewModel.BackCommand
				.Execute();
			// Returning true stops the platform's default back navigation.
			return true;
		}
		
		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			var set = this.CreateBindingSet<ImageCapturePage, ImageCaptureViewModel>();
			set.Bind(this)
				.For(v => v.AbortInteraction)
				.To(vm => vm.AbortInteraction);
			set.Bind(this)
				.For(v => v.ExpiredInteraction)
				.To(vm => vm.ExpiredInteraction);
			set.Apply();
		}
	}
}
