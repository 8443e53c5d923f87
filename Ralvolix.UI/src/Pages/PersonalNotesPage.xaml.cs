/*
 * Code-behind for the personal notes page that shows a confirmation popup for note deletion and
 * handles note cell taps and editor focus changes. Once the view model is set, a binding pushes
 * the view model's delete interaction into this page's property, whose setter subscribes to its
 * Requested event. Each request fills the popup from the supplied confirm action and shows it over
 * an overlay. Either popup button hides both elements and reports the user's choice through the
 * action's callback. Editor focus events reset and re-run validation of the view model's active
 * note.
 */
using System;
using System.Linq;
using Ralvolix.Core;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.PersonalNotes;
using Ralvolix.UI.Controls;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalNotesPage : MvxContentPage<PersonalNotesViewModel>
    {
        /// <summary>
        /// Holds the interaction the page is currently subscribed to, so the handler can be
        /// detached when the binding supplies a new one.
        /// </summary>
        private IMvxInteraction<BaseConfirmAction> _deleteNoteInteraction;
        public IMvxInteraction<BaseConfirmAction> DeleteNoteInteraction
        {
            get => _deleteNoteInteraction;
            set
            {
                // Detaching the previous interaction first keeps a replaced interaction from still
                // opening the popup.
                if (_deleteNoteInteraction != null)
                {
                    _deleteNoteInteraction.Requested -= DeleteInteractionRequest;
                }

                _deleteNoteInteraction = value;
                _deleteNoteInteraction.Requested += DeleteInteractionRequest;
            }
        }

        public PersonalNotesPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            var set = this.CreateBindingSet<PersonalNotesPage, PersonalNotesViewModel>();
            // Binds the view property to the view model's interaction, so the setter above runs
            // when the view model supplies one.
            set.Bind(this).For(v => v.DeleteNoteInteraction).To(vm => vm.DeleteNoteInteraction);
            set.Apply();
        }

        private void DeleteInteractionRequest(object? sender, MvxValueEventArgs<BaseConfirmAction> e)
        {
            var callback = e.Value;

            // If either named element is missing, nothing is shown and the callback is never
            // invoked.
            if (OverlayBoxView != null && PopupControl != null)
            {
                OverlayBoxView.IsVisible = true;
                PopupControl.IsVisible = true;

                PopupControl.PopupTitleLabelText = callback.Title;
                PopupControl.PopupMessageLabelText = callback.Message;
                PopupControl.PopupConfirmButtonText = callback.Confirm;
                PopupControl.PopupCancelButtonText = callback.Cancel;

                // Both commands are replaced on each request, so each button answers only the most
                // recent request's callback.
                PopupControl.ConfirmButtonCommand = new Command(() =>
                {
                    if (OverlayBoxView != null)
                    { 
                        OverlayBoxView.IsVisible = false;
                        PopupControl.IsVisible = false;
                    }
                    // Passes true for confirm here and false from the cancel button below, after
                    // the popup is hidden.
                    callback.ConfirmCallback(true);
                });
                PopupControl.CancelButtonCommand = new Command(() =>
                {
                    if (OverlayBoxView != null)
                    { 
                        OverlayBoxView.IsVisible = false;
                        PopupControl.IsVisible = false;
                    }
                    callback.ConfirmCallback(false);
                });
            }
        }
        
        // Opens the edit and delete swipe items of the tapped note cell.
        private void Cell_OnTapped(object sender, EventArgs e)
        {
            if (sender is ViewCell cell)
            {
                if (cell.LogicalChildren.Count > 0)
                {
                    // Only the first SwipeView among the cell's logical children is opened; other
                    // senders are ignored.
                    if (cell.LogicalChildren.FirstOrDefault(x => x is SwipeView) is SwipeView swipeView)
                    {
                        swipeView.Open(OpenSwipeItem.RightItems);
                    }
                }
            }
        }
        
        private void NoteEditor_OnFocused(object sender, FocusEventArgs e)
        {
            // Marks the note valid while editing, so an earlier failed validation stops showing
            // until the next Validate call.
            ViewModel.ActiveNote.IsValid = true;
        }

        private void NoteEditor_OnUnfocused(object sender, FocusEventArgs e)
        {
            // Null or empty text leaves the active note's value unchanged and skips validation.
            if (!string.IsNullOrEmpty(NoteEditor.Text))
            {
                // Surrounding whitespace is removed before validating, so "  milk " is stored as
                // "milk".
                ViewModel.ActiveNote.Value = NoteEditor.Text.Trim();
                ViewModel.ActiveNote.Validate();
            }
        }
    }
}
