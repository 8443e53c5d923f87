/*
 * Interprets MvvmCross navigation hints against the live Xamarin.Forms page tree, and pushes or
 * replaces pages with support for no-history pushes. ChangePresentation finds the reachable
 * NavigationPage through the overridden GetPageOfType, then pops, removes, selects tabs or pops a
 * set number of levels. GetPageOfType walks navigation, flyout, carousel and tabbed containers,
 * starting from the main page. PushOrReplacePage uses the same search to decide between pushing
 * onto an existing NavigationPage and replacing the root with a newly wrapped page.
 */
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralvolix.UI.Services
{
    public class SoltenorFormsPagePresenter : MvxFormsPagePresenter
    {
        public SoltenorFormsPagePresenter(IMvxFormsViewPresenter platformPresenter)
            : base(platformPresenter)
        {
        }

        public override async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            INavigation navigation;

            // Null when no NavigationPage is reachable from the main page; the pop-to-root, remove
            // and pop-recursive branches check for that.
            navigation = ((NavigableElement)GetPageOfType<NavigationPage>())?.Navigation;

            if (hint is MvxPopToRootPresentationHint popToRootHint)
            {
                // Modals are closed before the NavigationPage check, so a pop-to-root with no
                // navigation stack still dismisses every modal.
                await CloseAllModals(popToRootHint.Animated);

                if (navigation is null)
                {
                    return true;
                }

                await navigation.PopToRootAsync(popToRootHint.Animated);
                return true;
            }

            if (hint is MvxPopPresentationHint popHint)
            {
                // If ViewModel is a Page inside of a Xamarin Modal Stack
                if (await PopModalToViewModel(navigation, popHint))
                {
                    // A pop satisfied inside the modal stack ends here and leaves the main
                    // navigation stack untouched.
                    return true;
                }

                // if viewmodel is not in the modal stack, do normal pop
                await PopToViewModel(navigation, popHint.ViewModelToPopTo, popHint.Animated);
                return true;
            }

            if (hint is MvxRemovePresentationHint removeHint)
            {
                if (navigation is null)
                {
                    return true;
                }

                // If ViewModel is a Page inside of a Xamarin Modal Stack
                foreach (Page page in navigation.ModalStack)
                {
                    // Each modal page's own Navigation is tried first. The first modal that
                    // removes the view model stops the search, so the main stack is searched only
                    // when no modal held it.
                    if (RemoveByViewModel(page.Navigation, removeHint.ViewModelToRemove))
                    {
                        return true;
                    }
                }

                // if viewmodel is not in the modal stack, do normal remove
                RemoveByViewModel(navigation, removeHint.ViewModelToRemove);
                return true;
            }

            if (hint is MvxPagePresentationHint pageHint)
            {
                // The view model is mapped to its registered view type, and the first page of that
                // type found in the tree is made current in its container.
                var type = ViewsContainer.GetViewType(pageHint.ViewModel);
                var page = GetPageOfTypeByType(type);

                if (page is not null)
                {
                    // Three cases are handled: a page placed directly in a tab, a page inside a
                    // NavigationPage that is itself a tab (the NavigationPage is selected), and a
                    // ContentPage inside a carousel.
                    if (page.Parent is TabbedPage tabbedPage)
                    {
                        tabbedPage.CurrentPage = page;
                    }
                    else if (page.Parent.Parent is TabbedPage tabbedPage2 && page.Parent is NavigationPage navigationPage)
                    {
                        tabbedPage2.CurrentPage = navigationPage;
                    }
                    else if (page.Parent is CarouselPage carouselPage)
                    {
                        if (page is ContentPage contentPage)
                        {
                            carouselPage.CurrentPage = contentPage;
                        }
                    }
                }

                // The hint is reported as handled even when no page of that type is shown.
                return true;
            }

            // Code to jump back to a desired depth
            if (hint is MvxPopRecursivePresentationHint popRecursiveHint)
            {
                if (navigation is null)
                {
                    return true;
                }

                int levelsDeep = popRecursiveHint.LevelsDeep;
                // LevelsDeep is capped at the stack size. For example, asking for 5 levels on a
                // stack of 3 pages pops 3 times.
                if (levelsDeep > navigation.NavigationStack.Count) levelsDeep = navigation.NavigationStack.Count;

                for (int count = 0; count < levelsDeep; count++)
                {
                    await navigation.PopAsync(popRecursiveHint.Animated);
                }
                return true;
            }

            return true;
        }

        public override TPage GetPageOfType<TPage>(Page rootPage = null)
        {
            if (rootPage is null)
            {
                // With no root given, the search starts at the application's main page.
                rootPage = FormsApplication.MainPage;
            }

            if (rootPage is TPage result)
            {
                return result;
            }

            if (rootPage is NavigationPage navigationPage)
            {
                // Only the navigation page's current page is searched, not the pages beneath it.
                return GetPageOfType<TPage>(navigationPage.CurrentPage);
            }
            else if (rootPage is FlyoutPage flyoutPage)
            {
                // The detail is searched before the flyout, so a match in the detail wins.
                result = GetPageOfType<TPage>(flyoutPage.Detail);
                if (result is not null)
                {
                    return result;
                }

                return GetPageOfType<TPage>(flyoutPage.Flyout);
            }
            else if (rootPage is CarouselPage carouselPage)
            {
                foreach (Page page in carouselPage.Children)
                {
                    var tPage = GetPageOfType<TPage>(page);
                    if (tPage is not null)
                    {
                        return tPage;
                    }
                }
            }
            else if (rootPage is TabbedPage tabbedPage)
            {
                foreach (Page page in tabbedPage.Children)
                {
                    var tPage = GetPageOfType<TPage>(page);
                    if (tPage is not null)
                    {
                        return tPage;
                    }
                    else if (page is NavigationPage navigationPage2)
                    {
                        // When a tab is a NavigationPage whose current page holds no match, each
                        // page in its stack is checked as well.
                        foreach (Page navPage in navigationPage2.Pages)
                        {
                            var tPage2 = GetPageOfType<TPage>(navPage);
                            if (tPage2 is not null)
                            {
                                return tPage2;
                            }
                        }
                    }
                }
            }

            // Reached only after every check failed, and rootPage is already known not to be
            // TPage, so this yields null.
            return rootPage as TPage;
        }

        // A push method that allows no-history pushes.
        public override async Task PushOrReplacePage(Page rootPage, Page page, MvxPagePresentationAttribute attribute)
        {
            if (rootPage is null)
            {
                rootPage = FormsApplication.MainPage;
            }

            NavigationPage navigationPage = GetPageOfType<NavigationPage>(rootPage);

            // When the NavigationPage found has another NavigationPage as its current page, the
            // push recurses into that nested one.
            if (attribute.WrapInNavigationPage && navigationPage?.CurrentPage is NavigationPage nestedNavDetailPage)
            {
                await PushOrReplacePage(nestedNavDetailPage, page, attribute);
                return;
            }

            if (!attribute.WrapInNavigationPage)
            {
                // Pages that do not ask for a NavigationPage wrapper always replace the root
                // instead of being pushed.
                ReplacePageRoot(rootPage, page, attribute);
                return;
            }

            if (navigationPage is null
                && rootPage is not null
                && rootPage.Parent is NavigationPage rootDetailNavPage)
            {
                // A root that sits inside a NavigationPage falls back to that parent as the push
                // target.
                navigationPage = rootDetailNavPage;
            }

            if (navigationPage is null || attribute is not null && attribute.NoHistory)
            {
                // With NoHistory, or with no NavigationPage at all, the page gets a new
                // NavigationPage and becomes the root, so the previous back stack is dropped.
                NavigationPage wrappedPage = CreateNavigationPage(page);
                ReplacePageRoot(rootPage, wrappedPage, attribute);
            }
            else
            {
                // topPage ends up as the last NavigationPage listed by CurrentPageTree. That page
                // receives the push in preference to the one found by the search.
                NavigationPage topPage = null;

                // we need this enumeration for those edge cases found with tabs, side-bars with navigation pages
                foreach (object presentedPage in CurrentPageTree)
                {
                    if (presentedPage is NavigationPage navPage)
                    {
                        topPage = navPage;
                    }
                }

                if (topPage is not null)
                {
                    await topPage.PushAsync(page, attribute.Animated);
                }
                else
                {
                    await navigationPage.PushAsync(page, attribute.Animated);
                }
            }
        }
    }
}
