using MvvmCross.Binding.Extensions;
using System;
using System.Collections;

namespace Ralvolix.UI.Converters
{
    public class ListCountIsMoreThanOneConverter : Xamarin.CommunityToolkit.Converters.BaseNullableConverterOneWay<IEnumerable, bool>
    {
        /// <summary>
        /// Returns true only for two or more items. The base class handles a null list.
        /// </summary>
        public override bool ConvertFrom(IEnumerable value)
        {
            // Explicitly using MvxEnumerableExtensions.Count(this IEnumerable enumerable) from MVVM Cross.
            // A compile error will occur if using .Count(), as it tried to use the LINQ extension which has no idea how to count IEnumerables
            return value.Count() > 1;
        }
    }
}
