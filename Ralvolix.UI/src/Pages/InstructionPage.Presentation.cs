namespace Ralvolix.UI.Pages
{
    using Ralvolix.Core.ViewModels.Instructions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using vm = Ralvolix.Core.ViewModels.Instructions.InstructionViewModel;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionPage : BaseContentPage<vm>
    {
    }
}
