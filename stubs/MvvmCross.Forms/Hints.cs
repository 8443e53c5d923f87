// Stand-in for MvvmCross (not served): the presentation hints that the Forms presenter takes, to
// pop or remove pages instead of showing one.
using System;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters.Hints
{
    /// <summary>Closes the modal pages and pops the navigation stack to its root.</summary>
    public class MvxPopToRootPresentationHint : MvxPresentationHint
    {
        public MvxPopToRootPresentationHint(bool animated = true)
        {
            Animated = animated;
        }

        public bool Animated { get; set; }
    }

    /// <summary>Pops pages until the page of the view model type is on top.</summary>
    public class MvxPopPresentationHint : MvxPresentationHint
    {
        public MvxPopPresentationHint(Type viewModelToPopTo, bool animated = true)
        {
            ViewModelToPopTo = viewModelToPopTo;
            Animated = animated;
        }

        public Type ViewModelToPopTo { get; }

        public bool Animated { get; set; }
    }

    /// <summary>Takes the page of the view model out of its stack without showing another.</summary>
    public class MvxRemovePresentationHint : MvxPresentationHint
    {
        public MvxRemovePresentationHint(IMvxViewModel viewModelToRemove)
        {
            ViewModelToRemove = viewModelToRemove;
        }

        public IMvxViewModel ViewModelToRemove { get; }
    }

    /// <summary>Pops the given number of pages.</summary>
    public class MvxPopRecursivePresentationHint : MvxPresentationHint
    {
        public MvxPopRecursivePresentationHint(int levelsDeep, bool animated = true)
        {
            LevelsDeep = levelsDeep;
            Animated = animated;
        }

        public int LevelsDeep { get; }

        public bool Animated { get; set; }
    }
}
