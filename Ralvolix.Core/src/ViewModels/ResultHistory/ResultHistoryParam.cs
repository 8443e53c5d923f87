using Ralvolix.Core.Models;

namespace Ralvolix.Core.ViewModels.ResultHistory
{
    // NOTE: This is unused within the view model being passed to but is rather used as a convenience to hold
    // what is being passed as params in relevant ViewModels.
    public class ResultHistoryParam
    {
        /// <summary>
        /// Patient parameter being passed between ViewModels as this info is going to be used in result history page, done this way
        /// to avoid having to pass this data to analyser one
        /// </summary>
        public Patient SelectedPatient { get; set; }

        /// <summary>
        /// In order to know if result history can add new tests straight away or must wait until user patient details are done
        /// </summary>
        public bool FromPatientSelection { get; set; }
    }
}
