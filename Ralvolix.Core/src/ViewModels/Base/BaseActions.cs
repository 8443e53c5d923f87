using System;

namespace Ralvolix.Core.ViewModels.Base
{
    /// <summary>
    /// A popup with one button.
    /// </summary>
    public class BasePopupAction
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Confirm { get; set; }
    }

    /// <summary>
    /// A popup that asks to confirm or cancel; the callback gets true on confirm.
    /// </summary>
    public class BaseConfirmAction : BasePopupAction
    {
        public string Cancel { get; set; }
        public Action<bool> ConfirmCallback { get; set; }
    }
}
