/*
 * Turns an analysed test strip into a calprotectin reading. The first strip's line ratio is
 * checked against batch parameters found from the scanned barcode and device parameters already on
 * the result. It is then corrected for the device and converted to a concentration through an
 * inverse four-parameter logistic curve. Each failed check marks the result with a specific
 * invalid state and stops; a valid concentration is rounded and graded against the patient's
 * thresholds.
 */
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.Enums;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using System;

namespace Ralvolix.Core.Services;

public class CalprotectinInterpreterAgent : IInterpreterAgent
{
	private readonly IBatchService _batchService;

	public CalprotectinInterpreterAgent(IBatchService batchService)
	{
		_batchService = batchService;
	}

	public string InterpreterAgentName
	{
		get
		{
			return "Calprotectin";
		}
	}
	public void InterpretResult(ReaderModel readerModel, AnalysisModel analysis)
	{
		var tcRatio = analysis.TestStrips[0].Lines[0].TCRatio;
		var cValue = analysis.TestStrips[0].CLine.CScore;
		var appReaderResult = (ApplicationResultModel)readerModel.ReaderResult;
		appReaderResult.Timestamp = DateTime.UtcNow;
		// Blocks on the async lookup; a null batch from an unknown barcode is reported as invalid
		// parameters.
		var batchParam = _batchService.GetBatch(readerModel.BarcodeText).Result;
		appReaderResult.Batch = batchParam;


		if (batchParam == null)
		{
			appReaderResult.SetInvalidParametersResult();
			return;
		}

		if(double.IsNaN(tcRatio))
		{
			appReaderResult.SetInvalidWeakResult();
			return;
		}

		// A control score below the configured threshold means the strip is too weak to read, the
		// same outcome as a NaN ratio.
		if (cValue < readerModel.InterpreterConfiguration.Strips[0].InvalidThreshold)
		{
			appReaderResult.SetInvalidWeakResult();
			return;
		}

		if (appReaderResult.DeviceParameters == null)
		{
			appReaderResult.SetInvalidDeviceResult();
			return;
		}
		var result = CalculateResult(tcRatio, appReaderResult.DeviceParameters, batchParam);

		// An infinite or NaN value keeps its Below or Above state if set; anything else, such as y
		// equal to D, becomes an invalid concentration.
		if (result.Value == null || double.IsNaN(result.Value.Value) || double.IsInfinity(result.Value.Value))
		{
			if (result.State == ConcentrationResult.EState.Below)
			{
				appReaderResult.SetInvalidBelowResult();
			}
			else if(result.State == ConcentrationResult.EState.Above)
			{
				appReaderResult.SetInvalidAboveResult();
			}
			else
				appReaderResult.SetInvalidConcentrationResult();
			return;
		}

		// Only the stored value is rounded; grading below uses the unrounded result.
		appReaderResult.CalprotectinValue = Math.Round((double)result.Value, 2);
		var patientHighThres = appReaderResult.PatientParameters.HighThreshold;
		var patientModThres = appReaderResult.PatientParameters.ModerateThreshold;
		switch (result.State)
			{
				case ConcentrationResult.EState.Below:
					appReaderResult.SetInvalidBelowResult();
					break;
				case ConcentrationResult.EState.Valid:
					appReaderResult.ErrorCode = ResultExtensions.ResultValidCode;
					// Comparisons are strict: with high 200 and moderate 50, 120 is Moderate and
					// exactly 50 is Normal.
					if (result.Value > patientHighThres)
					{
						appReaderResult.CalprotectinStatus = CalprotectinStatus.High;
					}
					else if (result.Value > patientModThres)
					{
						appReaderResult.CalprotectinStatus = CalprotectinStatus.Moderate;
					}
					else
					{
						appReaderResult.CalprotectinStatus = CalprotectinStatus.Normal;
					}
					break;
				case ConcentrationResult.EState.Above:
				appReaderResult.SetInvalidAboveResult();
				break;
			default:
					throw new ArgumentOutOfRangeException("State");
			}
	}

	private ConcentrationResult CalculateResult(double tcRatio, DeviceParameters deviceParam, Batch batchParam)
	{
		// 1. Calculate Y (assay value)
		var y = DeviceCorrection(tcRatio, deviceParam.A, deviceParam.B, deviceParam.C);
		// These range checks apply only when A < D; FourPL repeats them for either ordering.
		if (batchParam.A < batchParam.D && y > batchParam.D)
		{
			return ConcentrationResult.Above;
		}
		if (batchParam.A < batchParam.D && y < batchParam.A)
		{
			return ConcentrationResult.Below;
		}

		return FourPL(y, batchParam.A, batchParam.B, batchParam.C, batchParam.D);
	}

	/// <summary>
	/// Step 2 of Algorithm
	/// </summary>
	/// <param name="y">Result of TCRatio</param>
	/// <param name="a">Device Parameter A</param>
	/// <param name="b">Device Parameter B</param>
	/// <param name="c">Device Parameter C</param>
	private double DeviceCorrection(double y, double a, double b, double c)
	{
		// Min on parabula
		var minParabolPosition = -b / (2 * a);
		// The quadratic applies only at or left of the parabola's vertex; beyond it y is kept.
		// Example a=1, b=-4, c=5: vertex 2, so y=1 gives 2 and y=3 stays 3.
		var corrected = (a * Math.Pow(y, 2)) + (b * y) + c;
		if (y > minParabolPosition)
		{
			corrected = y;
		}
		return corrected;
	}

	/// <summary>
	/// Step 3 of Algorithm
	/// </summary>
	/// <param name="y">Assay value of Device (TCRatio)</param>
	/// <param name="a">Batch Min</param>
	/// <param name="b">Batch Slope</param>
	/// <param name="c">Batch Middle</param>
	/// <param name="d">Batch Max</param>
	private ConcentrationResult FourPL(double y, double a, double b, double c, double d)
	{
		// Within range the curve is inverted as x = c * ((a - d) / (y - d) - 1)^(1/b).
		if (a < d)
		{
			if (y > d)
			{
				return ConcentrationResult.Above;
			}
			if (y < a)
			{
				return ConcentrationResult.Below;
			}
		}
		else
		{
			if (y < d)
			{
				return ConcentrationResult.Below;
			}
			if (y > a)
			{
				return ConcentrationResult.Above;
			}
		}
		// Example a=0, b=1, c=10, d=2, y=1: (-2 / -1) - 1 = 1, giving 10; y equal to a gives 0,
		// and y equal to d divides by zero.
		var concentration = (c * (Math.Pow(((a - d) / (y - d)) - 1.0, 1.0 / b)));
		return new ConcentrationResult
		{
			Value = concentration,
			State = ConcentrationResult.EState.Valid
		};
	}
}
