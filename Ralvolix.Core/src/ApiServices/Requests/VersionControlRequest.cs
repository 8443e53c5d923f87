/*
 * Version check input; VersionControlClient sends both strings as query parameters.
 */
namespace Ralvolix.Core.ApiServices.Requests
{
    public class VersionControlRequest
    {
        public string Platform { get; set; }
        public string VersionNumber { get; set; }
      }
}
