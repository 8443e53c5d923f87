/*
 * Wraps a popup layout in a Grid and exposes a region list, the selected region and two commands
 * as bindable properties. The hosting page binds these to supply the data and to handle a chosen
 * region or a cancel through its own commands.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Ralvolix.Core.ApiServices.Responses;
using MvvmCross.Localization;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegionSelectPopup : Grid
    {
        /// <summary>
        /// No default value or change callback is given, so Regions stays null until something
        /// binds or sets it.
        /// </summary>
        public static readonly BindableProperty RegionsProperty = BindableProperty.Create(nameof(Regions),
            typeof(List<PortalRegion>),
            typeof(RegionSelectPopup));

        /// <summary>
        /// Creates a new language binder on every read, keyed by "Ralvolix.Core" and the runtime
        /// type name, so a subclass gets text keyed by its own name.
        /// </summary>
        public virtual IMvxLanguageBinder TextSource => new MvxLanguageBinder("Ralvolix.Core", GetType().Name);

        public static readonly BindableProperty SelectedRegionProperty = BindableProperty.Create(nameof(SelectedRegion),
            typeof(PortalRegion),
            typeof(RegionSelectPopup));

        /// <summary>
        /// The command receives the chosen PortalRegion as its parameter.
        /// </summary>
        public static readonly BindableProperty RegionSelectedCommandProperty = BindableProperty.Create(nameof(RegionSelectedCommand),
            typeof(IAsyncCommand<PortalRegion>),
            typeof(RegionSelectPopup));

        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(nameof(CancelCommand),
            typeof(ICommand),
            typeof(RegionSelectPopup));

        public List<PortalRegion> Regions
        {
            // These getters cast the stored value and return null when nothing was set.
            get => (List<PortalRegion>)GetValue(RegionsProperty);
            set => SetValue(RegionsProperty, value);
        }

        public PortalRegion SelectedRegion
        {
            get => (PortalRegion)GetValue(SelectedRegionProperty);
            set => SetValue(SelectedRegionProperty, value);
        }

        public IAsyncCommand<PortalRegion> RegionSelectedCommand
        {
            get => (IAsyncCommand<PortalRegion>)GetValue(RegionSelectedCommandProperty);
            set => SetValue(RegionSelectedCommandProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        /// <summary>
        /// Builds the compiled XAML visual tree for this control.
        /// </summary>
        public RegionSelectPopup()
        {
            InitializeComponent();
        }
    }
}
