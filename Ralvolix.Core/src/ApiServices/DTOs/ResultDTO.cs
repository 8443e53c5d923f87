using System;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.DTOs
{
    /// <summary>
    /// A test result as it is uploaded and downloaded. An upload leaves UserId, Batch and Patient
    /// null; a download must carry Batch and Patient.
    /// </summary>
    public class ResultDTO
    {
        /// <summary>
        /// Zero on upload; the server's id in its reply and in downloads.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("patient_id")]
        public int? PatientId { get; set; }

        /// <summary>
        /// The uploader. Equal to PatientId when the patient recorded the result.
        /// </summary>
        [JsonProperty("user_id")]
        public int? UserId { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("date")]
        public DateTime? Date { get; set; }

        [JsonProperty("batch_id")]
        public int? BatchId { get; set; }

        [JsonProperty("batch")]
        public BatchDTO Batch { get; set; }

        [JsonProperty("patient")]
        public PatientDTO Patient { get; set; }

        /// <summary>
        /// The push notification token.
        /// </summary>
        [JsonProperty("phone_id")]
        public string PhoneId { get; set; }

        [JsonProperty("phone_make")]
        public string PhoneMake { get; set; }

        [JsonProperty("phone_model")]
        public string PhoneModel { get; set; }

        [JsonProperty("app_version")]
        public string AppVersion { get; set; }

        [JsonProperty("reader_version")]
        public string ReaderVersion { get; set; }

        /// <summary>
        /// Upper case, e.g. "ANDROID".
        /// </summary>
        [JsonProperty("phone_os")]
        public string PhoneOS { get; set; }

        /// <summary>
        /// The CalprotectinStatus name in upper case, e.g. "NORMAL".
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("value")]
        public double? Value { get; set; }

        /// <summary>
        /// An integer written as text, e.g. "100".
        /// </summary>
        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }

        [JsonProperty("minutes_overdue")]
        public string MinutesOverdue { get; set; }

        /// <summary>
        /// The line scores and T/C ratio of the first strip; -1 when missing.
        /// </summary>
        [JsonProperty("test_line_height")]
        public double? TestLineHeight { get; set; }

        [JsonProperty("reference_line_height")]
        public double? ReferenceLineHeight { get; set; }

        [JsonProperty("high_threshold")]
        public double? HighThreshold { get; set; }

        [JsonProperty("moderate_threshold")]
        public double? ModerateThreshold { get; set; }

        [JsonProperty("tc_ratio")]
        public double? TCRatio { get; set; }

        /// <summary>
        /// The strip image in Base64.
        /// </summary>
        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("soltenor_imaging_version")]
        public string SOLTENORImagingVersion { get; set; }

        [JsonProperty("soltenor_emgu_version")]
        public string SOLTENOREmguVersion { get; set; }
    }
}
