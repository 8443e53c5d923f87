/*
 * Holds a login session's tokens, username, optional user data and third-party flag; Newtonsoft
 * deserialization throws if a JsonRequired member is missing.
 */
using Newtonsoft.Json;

namespace Ralvolix.Core.Models;

public class SessionModel
{
  [JsonRequired]
  public string AccessToken
  {
    get;
    set;
  }

  [JsonRequired]
  public string RefreshToken
  {
    get;
    set;
  }

  [JsonRequired]
  public string Username
  {
    get;
    set;
  }

  public UserData UserData
  {
    get;
    set;
  }

  [JsonRequired]
  public bool ThirdPartyUser
  {
    get;
    set;
  }
}
