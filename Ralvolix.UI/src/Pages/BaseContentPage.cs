/*
 * Gives MvvmCross Forms content pages a helper that moves one event handler from a stored
 * interaction to a new one.
 */
using MvvmCross.Base;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using System;

namespace Ralvolix.UI.Pages
{
    public class BaseContentPage<TViewModel> : MvxContentPage<TViewModel> where TViewModel : class, IMvxViewModel
    {
        protected void SetInteraction<TEventArg>(ref IMvxInteraction<TEventArg> storage,
            IMvxInteraction<TEventArg> value,
            EventHandler<MvxValueEventArgs<TEventArg>> eventHandler)
        {  
            // The old interaction is detached first so the page stops reacting to it; this only
            // works if the same handler delegate is passed each time.
            if (storage != null)
            {
                storage.Requested -= eventHandler;
            }
            storage = value;
            storage.Requested += eventHandler;
        }
    }
}
