/*
 * Turns an ApplicationResultModel's calprotectin reading into display text measured against its
 * batch's limits. It also stamps a model with a status, a numeric code and a message for each
 * invalid or out-of-range outcome. The Set methods only assign fields, and saving the model is
 * left to the caller.
 */
using System;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Extensions
{
    public static class ResultExtensions
    {
        public const int ResultValidCode = 100;
        public const int DeviceInvalidCode = 104;
        public const int ResultAboveCode = 103;
        public const int ResultBelowCode = 102;
        public const int ResultInvalidCode = 101;
        public const string InvalidWeakStatus = "INVALID_WEAK";
        public const string InvalidDeviceStatus = "INVALID_DEVICE";
        public const string InvalidParametersStatus = "INVALID_PARAMETERS";
        public const string InvalidScoreAboveStatus = "INVALID_SCORE_ABOVE";
        public const string InvalidScoreBelowStatus = "INVALID_SCORE_BELOW";
        public const string InvalidConcentration = "INVALID_CONCENTRATION";

        public static string ToClassification(this ApplicationResultModel resultModel)
        {
            try
            {

                var value = resultModel.CalprotectinValue;
                var batch = resultModel.Batch;
                // Both bound strings are built up front. A null Batch throws here, is caught
                // below, and the method returns "ERROR".
                var lessThanString = $"<{batch.LowerLimit} {batch.Unit}";
                var greaterThanString = $">{batch.UpperLimit} {batch.Unit}";

                // With no numeric value, the stored status decides the text: Normal shows the
                // lower bound, High the upper bound and Invalid an empty string. Any other status
                // falls through to "ERROR".
                if (!value.HasValue)
                {
                    if (resultModel.CalprotectinStatus == CalprotectinStatus.Normal) return lessThanString;
                    else if (resultModel.CalprotectinStatus == CalprotectinStatus.High) return greaterThanString;
                    else if (resultModel.CalprotectinStatus == CalprotectinStatus.Invalid) return string.Empty;
                }

                if (value.HasValue)
                {
                    // Rounded through decimal, which uses banker's rounding, so 12.5 becomes 12
                    // and 13.5 becomes 14. A NaN or out-of-range double throws during the cast and
                    // ends in "ERROR".
                    var decimalValue = (decimal)value.Value;
                    value = (double) decimal.Round(decimalValue);

                    // Both bounds are inclusive. With limits 30 and 600, 29.6 rounds to 30 and
                    // prints as a value, while 29.4 rounds to 29 and prints the "<30" bound.
                    if (value >= batch.LowerLimit && value <= batch.UpperLimit)
                    {
                        return $"{value} {batch.Unit}";
                    }
                    else if (value < batch.LowerLimit)
                    {
                        return lessThanString;
                    }
                    else if (value > batch.UpperLimit)
                    {
                        return greaterThanString;
                    }
                }


            }
            catch(Exception ex)
            {
                // The exception is written to the console and swallowed, so display code always
                // gets a string back.
                Console.WriteLine(ex);
            }

            return "ERROR";
        }


        public static void SetInvalidDeviceResult(this ApplicationResultModel model)
        {
            model.CalprotectinStatus = CalprotectinStatus.Invalid;
            model.ErrorCode = DeviceInvalidCode;
            model.ErrorMessage = InvalidDeviceStatus;
        }

        /// <summary>
        /// Weak, parameter and concentration failures share code 101 and differ only in
        /// ErrorMessage, so the message is the only way to tell them apart.
        /// </summary>
        public static void SetInvalidWeakResult(this ApplicationResultModel model)
        {
            model.CalprotectinStatus = CalprotectinStatus.Invalid;
            model.ErrorCode = ResultInvalidCode;
            model.ErrorMessage = InvalidWeakStatus;
        }

        public static void SetInvalidParametersResult(this ApplicationResultModel model)
        {
            model.CalprotectinStatus = CalprotectinStatus.Invalid;
            model.ErrorCode = ResultInvalidCode;
            model.ErrorMessage = InvalidParametersStatus;
        }

        public static void SetInvalidConcentrationResult(this ApplicationResultModel model)
        {
            model.CalprotectinStatus = CalprotectinStatus.Invalid;
            model.ErrorCode = ResultInvalidCode;
            model.ErrorMessage = InvalidConcentration;
        }

        /// <summary>
        /// Below and above results are not marked Invalid. Their status becomes Normal or High,
        /// which ToClassification shows as the "&lt;lower" or "&gt;upper" bound when no value is
        /// set.
        /// </summary>
        public static void SetInvalidBelowResult(this ApplicationResultModel model)
        {
            model.CalprotectinStatus = CalprotectinStatus.Normal;
            model.ErrorCode = ResultBelowCode;
            model.ErrorMessage = InvalidScoreBelowStatus;
        }

        public static void SetInvalidAboveResult(this ApplicationResultModel model)
        {
            model.CalprotectinStatus = CalprotectinStatus.High;
            model.ErrorCode = ResultAboveCode;
            model.ErrorMessage = InvalidScoreAboveStatus;
        }

    }
}
