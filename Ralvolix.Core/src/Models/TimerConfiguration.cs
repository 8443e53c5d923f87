/*
 * Holds a stage timer's durations plus text keys and colours. ScanModel.TimerStart uses three of
 * the durations: the warning point falls WarningSpan before TimerLength ends, and the invalid
 * point falls WindowOfOpportunity after it. StageConfig carries one per stage.
 */
using System;

namespace Ralvolix.Core.Models;

public class TimerConfiguration
{
  public static string Key
  {
    get
    {
      return "TimerConfiguration";
    }
  }

  public int TimerInterval
  {
    get;
    set;
  }

  public TimeSpan TimerLength
  {
    get;
    set;
  }

  /// <summary>
  /// Must not exceed TimerLength, or the derived expiring time would fall before TimerStart.
  /// </summary>
  public TimeSpan WarningSpan
  {
    get;
    set;
  }

  public TimeSpan WindowOfOpportunity
  {
    get;
    set;
  }

  public string StepKey
  {
    get;
    set;
  }

  public string ContentKey
  {
    get;
    set;
  }

  public string StartButtonKey
  {
    get;
    set;
  }

  public string ContinueButtonKey
  {
    get;
    set;
  }

  public string SkipButtonKey
  {
    get;
    set;
  }

  public string SkipTitleKey
  {
    get;
    set;
  }

  public string SkipMessageKey
  {
    get;
    set;
  }

  public string ProceedNotificationTitle
  {
    get;
    set;
  }

  public string ProceedNotificationMessage
  {
    get;
    set;
  }

  public string WarningNotificationTitle
  {
    get;
    set;
  }

  public string WarningNotificationMessage
  {
    get;
    set;
  }

  public string ScanTestNotificationTitle
  {
    get;
    set;
  }

  public string ScanTestNotificationMessage
  {
    get;
    set;
  }

  public bool PatientUserCanSkip
  {
    get;
    set;
  }

  public string CanProceedColor
  {
    get;
    set;
  }

  public string CanNotProceedColor
  {
    get;
    set;
  }
}
