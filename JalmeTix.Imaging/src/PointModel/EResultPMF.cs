namespace JalmeTix.Imaging.PointModel
{
    /// <summary>
    /// Outcome of a point model fit. The fitter returns EFit, EMarginalFit or ENoFit; the names
    /// that the detector, the analyser, the overlay and the result handler use for the same
    /// outcomes are aliases of those three.
    /// </summary>
    public enum EResultPMF
    {
        ENoFit = 0,
        Unknown = ENoFit,
        NotFound = ENoFit,
        NOK = ENoFit,

        EFit = 1,
        FITTED = EFit,
        SUCCESS = EFit,
        Conformance = EFit,
        GreenLine = EFit,
        OK = EFit,

        EMarginalFit = 2,
        UnderDetection = EMarginalFit,
        YellowLine = EMarginalFit,

        no_patch = 3
    }

    /// <summary>
    /// Fit mode: learn, classifier, or warped learn mode. The app's reading modes fit with the
    /// classifier.
    /// </summary>
    public enum EModePMF
    {
        EClassifierMode = 0,
        CalextestreadMode = EClassifierMode,
        SearchForStrip_Fast = EClassifierMode,

        EWarpedLearnMode = 1
    }
}
