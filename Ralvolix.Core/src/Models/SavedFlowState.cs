/*
 * Captures a position in a test flow (flow step, stage step, carousel step, flow index and timer
 * end) together with the result model and test types.
 */
using System;
using System.Collections.Generic;

namespace Ralvolix.Core.Models;

public class SavedFlowState
{
  public Ralvolix.Core.Enums.FlowSteps FlowStep
  {
    get;
    set;
  }

  public int StageStep
  {
    get;
    set;
  }

  public int CarouselStep
  {
    get;
    set;
  }

  public DateTime? TimerEnd
  {
    get;
    set;
  }

  public int FlowIndex
  {
    get;
    set;
  }

  public ApplicationResultModel ResultModel
  {
    get;
    set;
  }

  public List<TestTypeModel> TestTypes
  {
    get;
    set;
  }

  /// <summary>
  /// TimerEnd is compared against UTC now, so it must hold UTC. A missing TimerEnd counts as not
  /// overdue, and more than one minute past counts as overdue: ending 10:00, at 10:01:30 gives 1.5
  /// minutes, so true.
  /// </summary>
  public bool IsOverdue
  {
    get
    {
      var overdueBy = DateTime.UtcNow - TimerEnd;
      return overdueBy.GetValueOrDefault(TimeSpan.Zero).TotalMinutes > 1;
    }
  }
}
