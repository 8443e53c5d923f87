/*
 * Carries a result model and a finished flag into the result detail view when navigating there.
 */
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.Core.ViewModels.ResultDetail
{
    public class ResultDetailParam
    {
        public ApplicationResultModel ResultModel { get; set; }
        public bool IsFinishedResult { get; set; }
    }
}
