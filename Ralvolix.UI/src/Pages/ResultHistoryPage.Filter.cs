/*
 * Holds an immutable batch filter for the result history page, pairing a partial name with a date
 * search period and reporting whether either part is set.
 */
using Ralvolix.Core.Enums;
using Ralvolix.Core.Results;
using Ralvolix.Core.ViewModels.ResultHistory;
using Ralvolix.UI.DTOs.ResultHistory;
using Ralvolix.UI.Entities;
using Ralvolix.UI.Models.ResultHistory;
using Ralvolix.UI.Navigation;
using Ralvolix.UI.Pages.Templates;
using Ralvolix.UI.Services.Implementations;
using Ralvolix.UI.Services.Interfaces.Navigation;
using Ralvolix.UI.Services.Interfaces.ResultHistory;
using Ralvolix.UI.Views;
using Ralvolix.UI.Views.ResultHistory;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using JalmeTix.PMFImageCapture;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    public partial class ResultHistoryPage : BaseContentPage<ResultHistoryViewModel>, IMvxOverridePresentationAttribute
    {
        private class BatchFilter
        {
            /// <summary>
            /// Shared instance made by the parameterless constructor, so its PartialName is null;
            /// both properties are get-only, so it cannot change later.
            /// </summary>
            public static BatchFilter Empty { get; } = new BatchFilter();

            public string PartialName { get; }
            public DateSearchPeriod Period { get; }

            /// <summary>
            /// A name of only spaces counts as unset: ("  ", None) gives false, while ("ab", None)
            /// gives true.
            /// </summary>
            public bool HasValue => !string.IsNullOrWhiteSpace(PartialName) || Period != DateSearchPeriod.None;

            public BatchFilter()
            {
            }

            /// <summary>
            /// Stores the name untrimmed; only HasValue ignores whitespace.
            /// </summary>
            public BatchFilter(string partialName, DateSearchPeriod period)
            {
                PartialName = partialName;
                Period = period;
            }
        }
    }
}
