/*
 * Stores one test result as a SQLite row, keeping complex values (patient and device parameters,
 * batch, timestamp info, interpretations and analysis) as JSON text columns. Each [Ignore]
 * property wraps its matching Json string property. Its getter deserializes a new object from the
 * string, and its setter serializes a value back into it, so only the string columns reach the
 * table. Id comes from BaseDbModel.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Localization;
using DalvoVio.Core.Extensions;
using DalvoVio.Imaging;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using Newtonsoft.Json;
using SQLite;

namespace Ralvolix.Core.Models;

public class ApplicationResultModel : BaseDbModel, IReaderResult
{
  public int RemoteId
  {
    get;
    set;
  }

  public int UserId
  {
    get;
    set;
  }

  public int PatientId
  {
    get;
    set;
  }

  public int TestTypeId
  {
    get;
    set;
  }

  /// <summary>
  /// The getter builds a fresh PatientParameters on every read, so changing a field of the returned
  /// object leaves PatientParametersJson untouched; assign the whole object back to persist it. A
  /// null or malformed string yields null because any exception is swallowed.
  /// </summary>
  [Ignore]
  public PatientParameters PatientParameters
  {
    get
    {
      try
      {
        return JsonConvert.DeserializeObject<PatientParameters>(PatientParametersJson);
      }
      catch (Exception)
      {
        return null;
      }
    }
    // Assigning null stores the text "null", which reads back as null.
    set => PatientParametersJson = JsonConvert.SerializeObject(value);
  }

  public string PatientParametersJson
  {
    get;
    set;
  }

  /// <summary>
  /// Batch, DeviceParameters, TimeStampInfo, Interpretations and AnalysisModel follow the same
  /// pattern: a new copy per read, and null on any deserialization failure.
  /// </summary>
  [Ignore]
  public Batch Batch
  {
    get
    {
      try
      {
        return JsonConvert.DeserializeObject<Batch>(BatchJson);
      }
      catch (Exception)
      {
        return null;
      }
    }
    set => BatchJson = JsonConvert.SerializeObject(value);
  }

  public string BatchJson
  {
    get;
    set;
  }

  [Ignore]
  public DeviceParameters DeviceParameters
  {
    get
    {
      try
      {
        return JsonConvert.DeserializeObject<DeviceParameters>(DeviceParametersJson);
      }
      catch (Exception)
      {
        return null;
      }
    }
    set => DeviceParametersJson = JsonConvert.SerializeObject(value);
  }

  public string DeviceParametersJson
  {
    get;
    set;
  }

  public double? CalprotectinValue
  {
    get;
    set;
  }

  public CalprotectinStatus CalprotectinStatus
  {
    get;
    set;
  }

  public string Notes
  {
    get;
    set;
  }

  public bool IsUploaded
  {
    get;
    set;
  }

  public ResultSource ResultSource
  {
    get;
    set;
  }

  public string ReaderVersion
  {
    get;
    set;
  }

  public string AppVersion
  {
    get;
    set;
  }

  public string OSVersion
  {
    get;
    set;
  }

  public string Platform
  {
    get;
    set;
  }

  public string DeviceMake
  {
    get;
    set;
  }

  public string DeviceModel
  {
    get;
    set;
  }

  public DateTime IncubationTimerEndDateTime
  {
    get;
    set;
  }

  public string MinutesOverdue
  {
    get;
    set;
  }

  public int ErrorCode
  {
    get;
    set;
  }

  public string ErrorMessage
  {
    get;
    set;
  }

  public DateTime Timestamp
  {
    get;
    set;
  }

  [Ignore]
  public TimeStampInfo TimeStampInfo
  {
    get
    {
      try
      {
        return JsonConvert.DeserializeObject<TimeStampInfo>(TimeStampInfoJson);
      }
      catch (Exception)
      {
        return null;
      }
    }
    set => TimeStampInfoJson = JsonConvert.SerializeObject(value);
  }

  public string TimeStampInfoJson
  {
    get;
    set;
  }

  /// <summary>
  /// Changes to the returned list, such as an added Interpretation, are lost unless the list is
  /// assigned back through this setter, which rewrites InterpretationsJson.
  /// </summary>
  [Ignore]
  public List<Interpretation> Interpretations
  {
    get
    {
      try
      {
        return JsonConvert.DeserializeObject<List<Interpretation>>(InterpretationsJson);
      }
      catch (Exception)
      {
        return null;
      }
    }
    set => InterpretationsJson = JsonConvert.SerializeObject(value);
  }

  public string InterpretationsJson
  {
    get;
    set;
  }

  [Ignore]
  public AnalysisModel AnalysisModel
  {
    get
    {
      try
      {
        return JsonConvert.DeserializeObject<AnalysisModel>(AnalysisModelJson);
      }
      catch (Exception)
      {
        return null;
      }
    }
    set => AnalysisModelJson = JsonConvert.SerializeObject(value);
  }

  public string AnalysisModelJson
  {
    get;
    set;
  }

  public string TestName
  {
    get;
    set;
  }
}
