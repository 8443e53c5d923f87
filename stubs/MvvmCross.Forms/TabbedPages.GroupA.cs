// Stand-in for MvvmCross.Forms (not served): the tabbed page bound to a view model. Its
// BindingContext is its view model (the presenter sets either), and the page tells the view
// model when it appears and disappears, as the content page does.
using System;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Views
{
    public class MvxTabbedPage : TabbedPage
    {
        private IMvxViewModel _viewModelSet;

        /// <summary>What the page's bindings resolve against: the view model.</summary>
        public object DataContext
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        /// <summary>Setting it makes it the binding context, then calls OnViewModelSet.</summary>
        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        protected virtual void OnViewModelSet()
        {
        }

        /// <summary>A new view model as binding context is the page's view model: OnViewModelSet runs once for it.</summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var viewModel = BindingContext as IMvxViewModel;
            if (viewModel == null || viewModel == _viewModelSet)
                return;
            _viewModelSet = viewModel;
            OnViewModelSet();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }
    }

    public class MvxTabbedPage<TViewModel> : MvxTabbedPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
