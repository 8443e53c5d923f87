/*
 * Translation reply: a culture name and its key-to-text localisation map.
 */
using System.Collections.Generic;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class TranslationDownloadResponse : BaseResponse
    {
        public string Culture { get; set; }
        public Dictionary<string, string> Localisations { get; set; }
    }
}
