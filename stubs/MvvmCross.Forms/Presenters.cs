// Stand-in for MvvmCross.Forms (not served): the Forms presenter. It finds the page of a view
// model (IMvxViewsContainer), makes it with the view model set, and shows it as its presentation
// attribute (or the page itself, for the request) says: on a navigation page or in place of the root, with or without history, or as a
// tab of a tabbed page. It pops, removes and closes pages for the navigation service, and tells a
// view model that its page is gone (ViewDestroy) when the page leaves its stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Exceptions;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Xamarin.Forms;

namespace MvvmCross.Forms.Presenters
{
    /// <summary>The platform's presenter: it owns the Forms application and passes pages on to the page presenter.</summary>
    public interface IMvxFormsViewPresenter : IMvxViewPresenter
    {
        Application FormsApplication { get; set; }

        IMvxFormsPagePresenter FormsPagePresenter { get; set; }

        /// <summary>Makes sure the native view that hosts Forms (the activity) is shown.</summary>
        bool ShowPlatformHost(Type hostViewModel = null);
    }

    /// <summary>The presenter of Forms pages.</summary>
    public interface IMvxFormsPagePresenter : IMvxViewPresenter
    {
        IMvxFormsViewPresenter PlatformFormsViewPresenter { get; set; }
    }

    public class MvxFormsPagePresenter : IMvxFormsPagePresenter
    {
        private readonly ConditionalWeakTable<IMvxViewModel, object> _destroyed = new ConditionalWeakTable<IMvxViewModel, object>();
        private IMvxViewsContainer _viewsContainer;
        private Application _watchedApplication;

        public MvxFormsPagePresenter(IMvxFormsViewPresenter platformPresenter)
        {
            PlatformFormsViewPresenter = platformPresenter;
        }

        public IMvxFormsViewPresenter PlatformFormsViewPresenter { get; set; }

        public virtual Application FormsApplication => PlatformFormsViewPresenter.FormsApplication;

        /// <summary>The registered views container, else one over the Forms application's assembly.</summary>
        public virtual IMvxViewsContainer ViewsContainer
        {
            get
            {
                if (_viewsContainer == null)
                {
                    IMvxViewsContainer registered = null;
                    Mvx.IoCProvider?.TryResolve(out registered);
                    _viewsContainer = registered ?? new MvxViewsContainer(new[] { FormsApplication.GetType().Assembly });
                }
                return _viewsContainer;
            }
            set => _viewsContainer = value;
        }

        /// <summary>
        /// The pages shown now, from the main page down through navigation, tabbed and carousel
        /// pages (their current page) and flyout pages (their detail), then the same for each
        /// modal page from the bottom of the modal stack.
        /// </summary>
        public virtual IEnumerable<Page> CurrentPageTree
        {
            get
            {
                var application = FormsApplication;
                if (application == null)
                    yield break;
                foreach (var page in Tree(application.MainPage))
                    yield return page;
                foreach (var modal in application.NavigationProxy.ModalStack.ToArray())
                {
                    foreach (var page in Tree(modal))
                        yield return page;
                }
            }
        }

        public virtual async Task<bool> Show(IMvxViewModel viewModel)
        {
            WatchApplication();
            var viewType = ViewsContainer.GetViewType(viewModel.GetType())
                           ?? throw new MvxException(null, "No page found for " + viewModel.GetType().FullName);
            PlatformFormsViewPresenter.ShowPlatformHost();
            var attribute = GetOverridePresentationAttribute(viewType, viewModel) ?? GetPresentationAttribute(viewType);

            if (attribute is MvxPagePresentationAttribute pageAttribute)
            {
                if (IsTab(pageAttribute))
                    return await ShowTab(viewType, pageAttribute, viewModel);
                return await ShowContentPage(viewType, pageAttribute, viewModel);
            }
            throw new MvxException(null, "The presentation " + attribute.GetType().Name + " of " + viewType.Name + " is not supported");
        }

        /// <summary>The page of the view model leaves its modal stack, navigation stack or tabbed page.</summary>
        public virtual async Task<bool> Close(IMvxViewModel viewModel)
        {
            var application = FormsApplication;
            var page = AllPages().FirstOrDefault(p => ViewModelOf(p) == viewModel);
            if (page == null)
                return false;

            var modals = application.NavigationProxy.ModalStack;
            var modal = modals.FirstOrDefault(m => AllPages(m).Contains(page));
            if (modal != null && (modal == page || (modal is NavigationPage wrapper && wrapper.RootPage == page)))
            {
                while (modals.Count > 0)
                {
                    var top = modals[modals.Count - 1];
                    await application.NavigationProxy.PopModalAsync(true);
                    if (top == modal)
                        break;
                }
                return true;
            }

            switch (page.Parent)
            {
                case NavigationPage navigationPage when navigationPage.Navigation.NavigationStack.Count > 1:
                    if (navigationPage.CurrentPage == page)
                    {
                        await navigationPage.PopAsync(true);
                    }
                    else
                    {
                        navigationPage.Navigation.RemovePage(page);
                        Destroy(page);
                    }
                    return true;
                case NavigationPage navigationPage when navigationPage.Parent is TabbedPage tabHost:
                    tabHost.Children.Remove(navigationPage);
                    Destroy(navigationPage);
                    return true;
                case TabbedPage tabbedPage:
                    tabbedPage.Children.Remove(page);
                    Destroy(page);
                    return true;
                default:
                    return false;
            }
        }

        public virtual async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            var navigation = ((NavigableElement)GetPageOfType<NavigationPage>())?.Navigation;
            switch (hint)
            {
                case MvxPopToRootPresentationHint popToRoot:
                    await CloseAllModals(popToRoot.Animated);
                    if (navigation != null)
                        await navigation.PopToRootAsync(popToRoot.Animated);
                    return true;
                case MvxPopPresentationHint pop:
                    if (!await PopModalToViewModel(navigation, pop))
                        await PopToViewModel(navigation, pop.ViewModelToPopTo, pop.Animated);
                    return true;
                case MvxRemovePresentationHint remove:
                    foreach (var modal in FormsApplication.NavigationProxy.ModalStack.ToArray())
                    {
                        if (RemoveByViewModel(modal.Navigation, remove.ViewModelToRemove))
                            return true;
                    }
                    RemoveByViewModel(navigation, remove.ViewModelToRemove);
                    return true;
                case MvxPopRecursivePresentationHint popRecursive:
                    for (var level = 0; navigation != null && level < popRecursive.LevelsDeep && navigation.NavigationStack.Count > 1; level++)
                        await navigation.PopAsync(popRecursive.Animated);
                    return true;
                case MvxPagePresentationHint pageHint:
                    var page = GetPageOfTypeByType(ViewsContainer.GetViewType(pageHint.ViewModel));
                    if (page?.Parent is TabbedPage tabbedPage)
                        tabbedPage.CurrentPage = page;
                    else if (page?.Parent is NavigationPage navigationPage && navigationPage.Parent is TabbedPage outerTabs)
                        outerTabs.CurrentPage = navigationPage;
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>The first page of the type, depth first from the main page (or the given page).</summary>
        public virtual TPage GetPageOfType<TPage>(Page rootPage = null) where TPage : Page
        {
            rootPage ??= FormsApplication.MainPage;
            switch (rootPage)
            {
                case null:
                    return null;
                case TPage found:
                    return found;
                case NavigationPage navigationPage:
                    return GetPageOfType<TPage>(navigationPage.CurrentPage);
                case FlyoutPage flyoutPage:
                    return GetPageOfType<TPage>(flyoutPage.Detail) ?? GetPageOfType<TPage>(flyoutPage.Flyout);
                case TabbedPage tabbedPage:
                    return tabbedPage.Children.Select(GetPageOfType<TPage>).FirstOrDefault(p => p != null);
                case CarouselPage carouselPage:
                    return carouselPage.Children.Select(GetPageOfType<TPage>).FirstOrDefault(p => p != null);
                default:
                    return null;
            }
        }

        /// <summary>GetPageOfType for a type known at run time; null for a null type.</summary>
        public virtual Page GetPageOfTypeByType(Type type)
        {
            if (type == null)
                return null;
            var method = typeof(MvxFormsPagePresenter).GetMethod(nameof(GetPageOfType)).MakeGenericMethod(type);
            return (Page)method.Invoke(this, new object[] { null });
        }

        public virtual async Task<bool> ShowContentPage(Type viewType, MvxPagePresentationAttribute attribute, IMvxViewModel viewModel)
        {
            var page = CreatePage(viewType, viewModel);
            await PushOrReplacePage(FormsApplication.MainPage, page, attribute);
            return true;
        }

        /// <summary>
        /// The page becomes a tab of the tabbed page on screen (one is made in place of the root
        /// when there is none), wrapped in its own navigation page when asked, titled as the
        /// attribute says, and selected.
        /// </summary>
        public virtual async Task<bool> ShowTab(Type viewType, MvxPagePresentationAttribute attribute, IMvxViewModel viewModel)
        {
            var page = CreatePage(viewType, viewModel);
            var title = AttributeValue(attribute, "Title") as string;
            if (!string.IsNullOrEmpty(title))
                page.Title = title;
            var icon = AttributeValue(attribute, "Icon") as string;
            if (!string.IsNullOrEmpty(icon))
                page.IconImageSource = icon;

            var tabHost = GetPageOfType<TabbedPage>();
            if (tabHost == null)
            {
                tabHost = new TabbedPage();
                var rootAttribute = new MvxContentPagePresentationAttribute { WrapInNavigationPage = false, Animated = attribute.Animated };
                await PushOrReplacePage(FormsApplication.MainPage, tabHost, rootAttribute);
            }
            Page tab = page;
            if (attribute.WrapInNavigationPage)
            {
                tab = CreateNavigationPage(page);
                tab.Title = page.Title;
                tab.IconImageSource = page.IconImageSource;
            }
            tabHost.Children.Add(tab);
            tabHost.CurrentPage = tab;
            return true;
        }

        /// <summary>
        /// On the navigation page of the root when the page is to be wrapped in one (a new
        /// navigation page replaces the root when there is none, or when NoHistory asks for it),
        /// else in place of the root.
        /// </summary>
        public virtual async Task PushOrReplacePage(Page rootPage, Page page, MvxPagePresentationAttribute attribute)
        {
            rootPage ??= FormsApplication.MainPage;
            if (!attribute.WrapInNavigationPage)
            {
                ReplacePageRoot(rootPage, page, attribute);
                return;
            }
            var navigationPage = GetPageOfType<NavigationPage>(rootPage);
            if (navigationPage == null || attribute.NoHistory)
                ReplacePageRoot(rootPage, CreateNavigationPage(page), attribute);
            else
                await navigationPage.PushAsync(page, attribute.Animated);
        }

        /// <summary>
        /// The page takes the place of the existing one: the detail of its flyout page, its tab, or
        /// the main page. The pages it replaces are gone. A page that is not to be wrapped, and
        /// keeps history, goes instead onto the navigation page of the current tab where there is
        /// one, so that back returns to the tab's page.
        /// </summary>
        public virtual void ReplacePageRoot(Page existingPage, Page page, MvxPagePresentationAttribute attribute)
        {
            if (!attribute.WrapInNavigationPage && !attribute.NoHistory
                && GetPageOfType<TabbedPage>(existingPage) is { CurrentPage: NavigationPage tab })
            {
                _ = tab.PushAsync(page, attribute.Animated);
                return;
            }
            var application = FormsApplication;
            switch (existingPage?.Parent)
            {
                case FlyoutPage flyoutPage when flyoutPage.Detail == existingPage:
                    flyoutPage.Detail = page;
                    break;
                case TabbedPage tabbedPage:
                    var index = tabbedPage.Children.IndexOf(existingPage);
                    tabbedPage.Children[index] = page;
                    break;
                default:
                    existingPage = application.MainPage;
                    application.MainPage = page;
                    break;
            }
            if (existingPage != null)
                Destroy(existingPage);
        }

        /// <summary>A navigation page whose popped pages are gone.</summary>
        public virtual NavigationPage CreateNavigationPage(Page root = null)
        {
            var navigationPage = root == null ? new NavigationPage() : new NavigationPage(root);
            navigationPage.Popped += (_, e) => Destroy(e.Page);
            navigationPage.PoppedToRoot += (_, e) =>
            {
                if (e is PoppedToRootEventArgs popped)
                {
                    foreach (var page in popped.PoppedPages)
                        Destroy(page);
                }
            };
            return navigationPage;
        }

        public virtual async Task CloseAllModals(bool animated = true)
        {
            var navigation = FormsApplication.NavigationProxy;
            while (navigation.ModalStack.Count > 0)
                await navigation.PopModalAsync(animated);
        }

        /// <summary>
        /// When a modal page holds the page of the view model type, the modal pages above it are
        /// popped and its own navigation stack is popped to that page; false when none holds it.
        /// </summary>
        public virtual async Task<bool> PopModalToViewModel(INavigation navigation, MvxPopPresentationHint hint)
        {
            navigation ??= FormsApplication.NavigationProxy;
            var modals = navigation.ModalStack.ToList();
            var index = modals.FindLastIndex(m => AllPages(m).Any(p => ViewModelOf(p)?.GetType() == hint.ViewModelToPopTo));
            if (index < 0)
                return false;
            for (var count = modals.Count - 1; count > index; count--)
                await navigation.PopModalAsync(hint.Animated);
            if (GetPageOfType<NavigationPage>(modals[index]) is NavigationPage inner)
                await PopToViewModel(inner.Navigation, hint.ViewModelToPopTo, hint.Animated);
            return true;
        }

        /// <summary>Pops the navigation stack until the page of the view model type is on top.</summary>
        public virtual async Task PopToViewModel(INavigation navigation, Type viewModelType, bool animated)
        {
            if (navigation == null)
                return;
            var stack = navigation.NavigationStack.ToList();
            var index = stack.FindLastIndex(p => ViewModelOf(p)?.GetType() == viewModelType);
            if (index < 0)
                return;
            for (var count = stack.Count - 1; count > index; count--)
                await navigation.PopAsync(animated);
        }

        /// <summary>Takes the page of the view model out of the navigation stack; false when it is not in it.</summary>
        public virtual bool RemoveByViewModel(INavigation navigation, IMvxViewModel viewModel)
        {
            var page = navigation?.NavigationStack.FirstOrDefault(p => ViewModelOf(p) == viewModel);
            if (page == null)
                return false;
            navigation.RemovePage(page);
            Destroy(page);
            return true;
        }

        /// <summary>The attribute on the page type, else a content page's default.</summary>
        protected virtual MvxBasePresentationAttribute GetPresentationAttribute(Type viewType)
        {
            return viewType.GetCustomAttributes(typeof(MvxBasePresentationAttribute), true).Cast<MvxBasePresentationAttribute>().FirstOrDefault()
                   ?? new MvxContentPagePresentationAttribute();
        }

        /// <summary>
        /// A page that picks its presentation (IMvxOverridePresentationAttribute) is made and asked
        /// for the request of the view model; null when it keeps the attribute on its class.
        /// </summary>
        protected virtual MvxBasePresentationAttribute GetOverridePresentationAttribute(Type viewType, IMvxViewModel viewModel)
        {
            if (!typeof(IMvxOverridePresentationAttribute).IsAssignableFrom(viewType))
                return null;
            var page = (IMvxOverridePresentationAttribute)Activator.CreateInstance(viewType);
            return page.PresentationAttribute(new MvxViewModelInstanceRequest(viewModel));
        }

        /// <summary>Makes the page and gives it the view model (its ViewModel, else its binding context).</summary>
        protected virtual Page CreatePage(Type viewType, IMvxViewModel viewModel)
        {
            Page page;
            try
            {
                page = (Page)Activator.CreateInstance(viewType);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (page is MvxContentPage contentPage)
                contentPage.ViewModel = viewModel;
            else
                page.BindingContext = viewModel;
            return page;
        }

        /// <summary>The view model of a page that the presenter made.</summary>
        protected static IMvxViewModel ViewModelOf(Page page) =>
            page is MvxContentPage contentPage ? contentPage.ViewModel : page?.BindingContext as IMvxViewModel;

        /// <summary>The pages of a tree are gone: each view model hears ViewDestroy once.</summary>
        protected virtual void Destroy(Page page)
        {
            foreach (var gone in AllPages(page))
            {
                var viewModel = ViewModelOf(gone);
                if (viewModel == null || _destroyed.TryGetValue(viewModel, out _) || AllPages().Contains(gone))
                    continue;
                _destroyed.Add(viewModel, null);
                viewModel.ViewDestroy(true);
            }
        }

        /// <summary>
        /// A tab is asked for with Position = Tab (MvxTabbedPagePresentationAttribute); read by name,
        /// so that any attribute with such a position is shown as a tab.
        /// </summary>
        private static bool IsTab(MvxPagePresentationAttribute attribute) =>
            AttributeValue(attribute, "Position")?.ToString() == "Tab";

        private static object AttributeValue(MvxPagePresentationAttribute attribute, string property) =>
            attribute.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance)?.GetValue(attribute);

        private void WatchApplication()
        {
            var application = FormsApplication;
            if (application == null || application == _watchedApplication)
                return;
            if (_watchedApplication != null)
                _watchedApplication.ModalPopped -= OnModalPopped;
            _watchedApplication = application;
            application.ModalPopped += OnModalPopped;
        }

        private void OnModalPopped(object sender, ModalPoppedEventArgs e) => Destroy(e.Modal);

        /// <summary>Every page in the application: stacks, tabs, flyouts and modals.</summary>
        private IEnumerable<Page> AllPages()
        {
            var application = FormsApplication;
            if (application == null)
                return Enumerable.Empty<Page>();
            return AllPages(application.MainPage).Concat(application.NavigationProxy.ModalStack.ToArray().SelectMany(AllPages));
        }

        private static IEnumerable<Page> AllPages(Page root)
        {
            if (root == null)
                yield break;
            yield return root;
            IEnumerable<Page> children;
            switch (root)
            {
                case NavigationPage navigationPage:
                    children = navigationPage.Navigation.NavigationStack;
                    break;
                case FlyoutPage flyoutPage:
                    children = new[] { flyoutPage.Flyout, flyoutPage.Detail };
                    break;
                case TabbedPage tabbedPage:
                    children = tabbedPage.Children;
                    break;
                case CarouselPage carouselPage:
                    children = carouselPage.Children;
                    break;
                default:
                    children = Enumerable.Empty<Page>();
                    break;
            }
            foreach (var child in children.ToArray())
            {
                foreach (var page in AllPages(child))
                    yield return page;
            }
        }

        private static IEnumerable<Page> Tree(Page page)
        {
            while (page != null)
            {
                yield return page;
                switch (page)
                {
                    case NavigationPage navigationPage:
                        page = navigationPage.CurrentPage;
                        break;
                    case FlyoutPage flyoutPage:
                        page = flyoutPage.Detail;
                        break;
                    case TabbedPage tabbedPage:
                        page = tabbedPage.CurrentPage;
                        break;
                    case CarouselPage carouselPage:
                        page = carouselPage.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
        }
    }
}
