/*
 * Picks a cloud icon for a result from a multi-binding of the result model (values[0]) and the
 * signed-in user (values[1]). The icon shows an upload cloud while the result is not uploaded and
 * a done cloud once it is. Its colour comes either from the user's blinding rule or from the
 * result's calprotectin status. Each name is turned into an ImageSource through
 * ImageSourceConverter's invariant-string conversion.
 */
using System;
using System.Globalization;
using Ralvolix.Core;
using Ralvolix.Core.Models;
using MvvmCross;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    /// <summary>
    /// Convert an ApplicationResultModel into the appropriate upload icon
    /// </summary>
    public class ResultToUploadIconConverter : IMultiValueConverter
    {
        /// <summary>
        /// The binding must supply at least two values, because values[1] is read once values[0] is
        /// not an ApplicationResultModel or once the model is found.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values[0] is the context for the converter, i.e. A model to convert
            var resultModel = values[0] as ApplicationResultModel;

            // values[1] is the user that is currently logged in
            if (resultModel == null || !(values[1] is UserData user))
            {
                // This is the fallback when either the model or the user is missing or has the
                // wrong type; it shows the blue upload icon whatever the upload state.
                var converter = new ImageSourceConverter();
                return converter.ConvertFromInvariantString("cloud_upload_blue");
            }

            // If they are a basic user and the result is blinded show the blue icon.
            if ((user.UserType == UserType.BasicEmail || user.UserType == UserType.BasicId) &&
                user.TestTypes.Find(x => (x.ProductId == resultModel.TestName || x.Name == resultModel.TestName))?.ResultBlinded != false)
            {
                // This branch is reached for BasicEmail and BasicId users when the first test type
                // matching the result's TestName, by ProductId or Name, has ResultBlinded not
                // equal to false. Because of ?. and != false, a user with no matching test type is
                // also treated as blinded and gets blue.
                var converter = new ImageSourceConverter();
                if (!resultModel.IsUploaded)
                {
                    return converter.ConvertFromInvariantString("cloud_upload_blue");
                }
                else
                {
                    return converter.ConvertFromInvariantString("cloud_done_blue");
                }
            }
            else
            {
                // Non-basic users, and basic users whose matched test is explicitly unblinded, get
                // a colour from the status: PositiveNegative gives red, Positive amber, Negative
                // green and Failed grey.
                switch (resultModel.CalprotectinStatus)
                {
                    case CalprotectinStatus.PositiveNegative:
                        if (!resultModel.IsUploaded)
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_upload_red");
                        }
                        else
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_done_red");
                        }

                    case CalprotectinStatus.Positive:
                        if (!resultModel.IsUploaded)
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_upload_amber");
                        }
                        else
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_done_amber");
                        }

                    case CalprotectinStatus.Negative:
                        if (!resultModel.IsUploaded)
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_upload_green");
                        }
                        else
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_done_green");
                        }

                    case CalprotectinStatus.Failed:
                        if (!resultModel.IsUploaded)
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_upload_grey");
                        }
                        else
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_done_grey");
                        }

                    // Any other status value falls back to the blue pair, the same icons blinded
                    // users see.
                    default:
                        if (!resultModel.IsUploaded)
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_upload_blue");
                        }
                        else
                        {
                            var converter = new ImageSourceConverter();
                            return converter.ConvertFromInvariantString("cloud_done_blue");
                        }
                }
            }
        }

        /// <summary>
        /// The converter is one-way; binding back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
