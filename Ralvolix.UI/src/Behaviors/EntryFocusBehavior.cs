using System;
using Ralvolix.UI.Controls;
using Xamarin.Forms;

namespace Ralvolix.UI.Behaviors
{
    /// <summary>
    /// When the user completes the entry (the return key), focus moves to the element named
    /// NextFocusElementName in the page; a templated entry control gets its inner entry focused.
    /// </summary>
    public class EntryFocusBehavior : Behavior<CustomEntryControl>
    {
        private CustomEntryControl _control;

        public string NextFocusElementName { get; set; }

        protected override void OnAttachedTo(CustomEntryControl bindable)
        {
            base.OnAttachedTo(bindable);
            _control = bindable;
            // The inner entry exists once the control template is applied, which XAML does before
            // it adds behaviors.
            if (bindable.ChildEntry != null)
                bindable.ChildEntry.Completed += OnCompleted;
        }

        protected override void OnDetachingFrom(CustomEntryControl bindable)
        {
            if (bindable.ChildEntry != null)
                bindable.ChildEntry.Completed -= OnCompleted;
            _control = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnCompleted(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(NextFocusElementName))
                return;

            // A name that is not in the page's name scope moves focus nowhere.
            var next = _control?.FindByName<VisualElement>(NextFocusElementName);
            if (next is CustomEntryBaseControl entryControl && entryControl.ChildEntry != null)
                entryControl.ChildEntry.Focus();
            else
                next?.Focus();
        }
    }
}
