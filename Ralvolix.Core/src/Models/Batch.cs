/*
 * Holds a batch record with a local Id from BaseDbModel beside a RemoteId, numeric parameters,
 * lower and upper limits with a unit, and creation and expiry dates. ApplicationResultModel embeds
 * it as JSON text in BatchJson.
 */
using System;

namespace Ralvolix.Core.Models;

public class Batch : BaseDbModel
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

  public double A
  {
    get;
    set;
  }

  public double B
  {
    get;
    set;
  }

  public double C
  {
    get;
    set;
  }

  public double D
  {
    get;
    set;
  }

  public string ProductId
  {
    get;
    set;
  }

  public string BatchNumber
  {
    get;
    set;
  }

  public double LowerLimit
  {
    get;
    set;
  }

  public double UpperLimit
  {
    get;
    set;
  }

  public string Unit
  {
    get;
    set;
  }

  public string Description
  {
    get;
    set;
  }

  public DateTime CreationDate
  {
    get;
    set;
  }

  public DateTime ExpiryDate
  {
    get;
    set;
  }
}
