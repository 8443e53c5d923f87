/*
 * Tracks a scan's state and timer as a bindable object. Setting TimerStart derives the expiring,
 * window-start and invalid times from TimerConfiguration, and setting TimerEnd derives
 * TotalTimerRun from TimerStart. Only Id, ScanState and TotalTimerRun are SQLite columns; the
 * other properties are ignored.
 */
using System;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using SQLite;

namespace Ralvolix.Core.Models;

public class ScanModel : MvxNotifyPropertyChanged
{
  private TimeSpan _currentTimeLeft;
  private ScanState _scanState;
  private TimerConfiguration _timerConfiguration;
  private DateTime _timerStart;
  private DateTime _timerExpiring;
  private DateTime _timerWooStart;
  private DateTime _timerInvalid;
  private DateTime _timerEnd;
  private TimeSpan _totalTimerRun;

  [PrimaryKey]
  [AutoIncrement]
  [JsonIgnore]
  public int Id
  {
    get;
    set;
  }

  [Ignore]
  public TimeSpan CurrentTimeLeft
  {
    get => _currentTimeLeft;
    set => SetProperty(ref _currentTimeLeft, value);
  }

  public ScanState ScanState
  {
    get => _scanState;
    set => SetProperty(ref _scanState, value);
  }

  [Ignore]
  public TimerConfiguration TimerConfiguration
  {
    get => _timerConfiguration;
    set => SetProperty(ref _timerConfiguration, value);
  }

  [Ignore]
  public DateTime TimerStart
  {
    get => _timerStart;
    // TimerConfiguration must be assigned first, since this setter reads it. With TimerLength 10
    // min, WarningSpan 2 min and WindowOfOpportunity 5 min, a start of 12:00 gives TimerExpiring
    // 12:08, TimerWOOStart 12:10 and TimerInvalid 12:15.
    set
    {
      SetProperty(ref _timerStart, value, nameof(TimerStart));
      SetProperty(ref _timerExpiring, value.Add(TimerConfiguration.TimerLength - TimerConfiguration.WarningSpan), nameof(TimerStart));
      SetProperty(ref _timerWooStart, value.Add(TimerConfiguration.TimerLength), nameof(TimerStart));
      SetProperty(ref _timerInvalid, value.Add(TimerConfiguration.TimerLength.Add(TimerConfiguration.WindowOfOpportunity)), nameof(TimerStart));
    }
  }

  [Ignore]
  public DateTime TimerExpiring
  {
    get => _timerExpiring;
    set => SetProperty(ref _timerExpiring, value);
  }

  [Ignore]
  public DateTime TimerWOOStart
  {
    get => _timerWooStart;
    set => SetProperty(ref _timerWooStart, value);
  }

  [Ignore]
  public DateTime TimerInvalid
  {
    get => _timerInvalid;
    set => SetProperty(ref _timerInvalid, value);
  }

  [Ignore]
  public DateTime TimerEnd
  {
    get => _timerEnd;
    // Set TimerStart before TimerEnd; starting 12:00 and ending 12:12 gives a TotalTimerRun of 12
    // minutes.
    set
    {
      SetProperty(ref _timerEnd, value, nameof(TimerEnd));
      SetProperty(ref _totalTimerRun, value - TimerStart, nameof(TimerEnd));
    }
  }

  public TimeSpan TotalTimerRun
  {
    get => _totalTimerRun;
    set => SetProperty(ref _totalTimerRun, value);
  }
}
