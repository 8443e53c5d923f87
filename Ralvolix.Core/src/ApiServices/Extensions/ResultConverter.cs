/*
 * Converts results between the app's ApplicationResultModel and the API's ResultDTO. ToDTO
 * flattens the first strip's first test line and reference line into scalar heights and a ratio
 * and uppercases enum names for the API. FromDTO rebuilds a model with a new Batch, thresholds and
 * a one-strip, one-line analysis; the paginated overload flags each rebuilt result as uploaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Data;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Extensions
{
    public static class ResultConverter
    {
        /// <summary>
        /// Converts an ApplicationResultModel to a ResultDTO, suitable for sending to the API
        /// </summary>
        public static ResultDTO ToDTO(this ApplicationResultModel model)
        {
            // Only the first strip and its first line are sent; AnalysisModel and its TestStrips
            // must be non-null.
            var testStrip = model.AnalysisModel.TestStrips.FirstOrDefault();
            var stripImageBase64 = testStrip?.StripImageBase64 ?? string.Empty;
            var lines = testStrip?.Lines.FirstOrDefault();
            // -1 marks absence: a strip with no lines sends TestLineHeight and TCRatio as -1 while
            // ReferenceLineHeight still carries its CScore.
            var testLineHeight = lines?.Score ?? -1;
            var tcRatio = lines?.TCRatio ?? -1;
            var referenceLineHeight = testStrip?.CLine?.CScore ?? -1;

            // Platform, PatientParameters and Batch handling differ: Platform and
            // PatientParameters must be non-null, e.g. "Android" becomes "ANDROID"; a null Batch
            // sends a null BatchId; the integer ErrorCode goes as decimal text; the imaging
            // version strings are fixed literals.
            return new ResultDTO
            {
                PatientId = model.PatientId,
                Notes = model.Notes,
                Date = model.Timestamp,
                BatchId = model.Batch?.RemoteId,
                PhoneId = Shared.PushNotificationToken,
                PhoneMake = model.DeviceMake,
                PhoneModel = model.DeviceModel,
                AppVersion = model.AppVersion,
                ReaderVersion = model.ReaderVersion,
                PhoneOS = model.Platform.ToUpper(), // Matches api enum
                Result = model.CalprotectinStatus.ToString().ToUpper(), // Matches api enum
                Value = model.CalprotectinValue,
                ErrorCode = model.ErrorCode.ToString(),
                ErrorMessage = model.ErrorMessage,
                MinutesOverdue = model.MinutesOverdue,
                TestLineHeight = testLineHeight,
                ReferenceLineHeight = referenceLineHeight,
                HighThreshold = model.PatientParameters.HighThreshold,
                ModerateThreshold = model.PatientParameters.ModerateThreshold,
                TCRatio = tcRatio,
                Image = stripImageBase64,
                SOLTENORImagingVersion = "2.0.1.1036",
                SOLTENOREmguVersion = "4.2.0",
            };
        }

        public static List<ApplicationResultModel> FromDTO(this BasePaginatedModel<ResultDTO> dto) 
        {            
            var results = new List<ApplicationResultModel>();

            // Each rebuilt result is flagged IsUploaded because it already exists on the server.
            foreach (var resultModel in dto.Results.Select(resultDTO => resultDTO.FromDTO()))
            {
                resultModel.IsUploaded = true;
                results.Add(resultModel);
            }

            return results;
        }
        
        public static ApplicationResultModel FromDTO(this ResultDTO dto)
        {
            var status = CalprotectinStatus.Unset;
            // Case-insensitive, so an uppercase name written by ToDTO maps back to its member;
            // null, empty or unknown text leaves Unset.
            if (Enum.TryParse<CalprotectinStatus>(dto.Result, true, out var ok))
            {
                status = ok;
            }

            // dto.Batch must be non-null; every field except TestTypeId is copied into a new
            // Batch.
            var batch = new Batch
            {
                RemoteId = dto.Batch.Id,
                BatchNumber = dto.Batch.BatchNumber,
                LowerLimit = dto.Batch.LowerLimit,
                UpperLimit = dto.Batch.UpperLimit,
                Unit = dto.Batch.Unit,
                ProductId = dto.Batch.ProductId,
                Description = dto.Batch.Description,
                CreationDate = dto.Batch.CreationDate,
                ExpiryDate = dto.Batch.ExpiryDate,
                A = dto.Batch.A,
                B = dto.Batch.B,
                C = dto.Batch.C,
                D = dto.Batch.D
            };

            // dto.Patient and its TestTypes must be non-null; TestName is null when no type
            // matches, and SingleOrDefault throws if two share the id.
            var testName = dto.Patient.TestTypes.SingleOrDefault(x => x.Id == dto.Batch.TestTypeId)?.Name;

            // Missing nullable fields fall back to defaults: PatientId 0, Timestamp
            // DateTime.MinValue, thresholds 0. Convert.ToInt32 turns null error text into 0 and
            // throws FormatException on non-numeric text. ResultSource is Patient when patient id
            // equals user id, else Subject.
            var result = new ApplicationResultModel
            {
                RemoteId = dto.Id,
                ResultSource = dto.PatientId == dto.UserId ? ResultSource.Patient : ResultSource.Subject,
                PatientId = dto.PatientId.GetValueOrDefault(),
                TestTypeId = dto.Batch.TestTypeId,
                TestName = testName,
                Notes = dto.Notes,
                Timestamp = dto.Date.GetValueOrDefault(),
                CalprotectinStatus = status,
                CalprotectinValue = dto.Value,
                ErrorCode = Convert.ToInt32(dto.ErrorCode),
                ErrorMessage = dto.ErrorMessage,
                DeviceMake = dto.PhoneMake,
                DeviceModel = dto.PhoneModel,
                MinutesOverdue = dto.MinutesOverdue,
                AppVersion = dto.AppVersion,
                ReaderVersion = dto.ReaderVersion,
                Batch = batch,
                PatientParameters = new PatientParameters
                {
                    ModerateThreshold = dto.ModerateThreshold.GetValueOrDefault(),
                    HighThreshold = dto.HighThreshold.GetValueOrDefault()
                },
                AnalysisModel = new DalvoVio.Imaging.Models.AnalysisModel
                {
                    TestStrips = new List<DalvoVio.Imaging.Models.TestStrip>
                    {
                        new DalvoVio.Imaging.Models.TestStrip
                        {
                            // A height absent from the reply becomes 0 here, unlike the -1 ToDTO
                            // sends; the strip image is not restored.
                            CLine = new DalvoVio.Imaging.Models.CLine {CScore = dto.ReferenceLineHeight.GetValueOrDefault()},
                            Lines = new List<DalvoVio.Imaging.Models.TLine>
                            {
                                new DalvoVio.Imaging.Models.TLine
                                {
                                    Score = dto.TestLineHeight.GetValueOrDefault(),
                                    TCRatio = dto.TCRatio.GetValueOrDefault()
                                }
                            }
                        }
                    }
                }
            };

            return result;
        }
    }
}
