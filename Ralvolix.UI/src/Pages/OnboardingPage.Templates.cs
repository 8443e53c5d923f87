using Ralvolix.Core.ViewModels.Onboarding;
using MvvmCross.Forms.Views;
using Xamarin.Forms;

namespace Ralvolix.UI.Pages
{
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        // Set by InitializeComponent: the page as its slides' templates find it by name, and the
        // dots under the carousel.
        private OnboardingPage OnboardingPageRef;
        private IndicatorView CarouselIndicator;

        /// <summary>
        /// The slide layouts that the template selector picks from, by the page's TemplateType and
        /// the screen's size: each builds fresh views for one slide.
        /// </summary>
        private object LoadStandardTemplate() => new CarouselItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate();

        private object LoadStandardLargeTemplate() => CreateInstructionPageTemplate().CreateContent();

        private object LoadValidTemplate() => LoadDataTemplate().CreateContent();

        private object LoadValidLargeTemplate() => CreateCarouselPageTemplate().CreateContent();

        private object LoadInvalidTemplate() => CreateInvalidPageTemplate("OnboardingLabelStyle").CreateContent();

        private object LoadInvalidLargeTemplate() => CreateInvalidPageTemplate(LargeLabelStyleKey).CreateContent();
    }
}
