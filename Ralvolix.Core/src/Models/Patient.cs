/*
 * Stores a patient row in SQLite with names and test types. The test types live as JSON text in
 * TestTypesJson, and the ignored TestTypes property converts on each access as
 * ApplicationResultModel does, returning null when the text is missing or invalid.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace Ralvolix.Core.Models;

public class Patient : BaseDbModel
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

  public string UserName
  {
    get;
    set;
  }

  public string FirstName
  {
    get;
    set;
  }

  public string LastName
  {
    get;
    set;
  }

  [Ignore]
  [JsonIgnore]
  public string FullName
  {
    get => FirstName + " " + LastName;
  }

  [Ignore]
  public List<TestTypeModel> TestTypes
  {
    get
    {
      try
      {
        return JsonConvert.DeserializeObject<List<TestTypeModel>>(TestTypesJson);
      }
      catch (Exception)
      {
        return null;
      }
    }
    set => TestTypesJson = JsonConvert.SerializeObject(value);
  }

  public string TestTypesJson
  {
    get;
    set;
  }
}
