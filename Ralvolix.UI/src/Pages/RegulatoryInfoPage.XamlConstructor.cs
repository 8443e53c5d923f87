/*
 * Builds the regulatory info page at runtime from its XAML, then looks up each named element in
 * the page's name scope and stores it in the matching field, so the rest of the partial class can
 * reach the nav bar, back button and text labels.
 */
using Ralvolix.Core.ViewModels.RegulatoryInfo;
using MvvmCross.Forms.Views;
using Xamarin.Forms;

namespace Ralvolix.UI.Pages
{
    /// <summary>
    /// Regulatory info page.
    /// </summary>
    public partial class RegulatoryInfoPage : MvxContentPage<RegulatoryInfoViewModel>
    {
        private void __InitComponentRuntime () {
            // Loading has to come first because it creates the elements and registers their names,
            // so lookups run before it would find nothing.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(RegulatoryInfoPage));
            // Each string must match an x:Name in the XAML exactly, or the field is left null.
            NavBar = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Grid>((Xamarin.Forms.Element)this, "NavBar");
            BackButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ImageButton>((Xamarin.Forms.Element)this, "BackButton");
            CalAppTitle = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>((Xamarin.Forms.Element)this, "CalAppTitle");
            CalAppContent = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>((Xamarin.Forms.Element)this, "CalAppContent");
            ConformityContentLabel = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>((Xamarin.Forms.Element)this, "ConformityContentLabel");
            USContentLabel = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>((Xamarin.Forms.Element)this, "USContentLabel");
            CopyrightLabel = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>((Xamarin.Forms.Element)this, "CopyrightLabel");
        }
    }
}
