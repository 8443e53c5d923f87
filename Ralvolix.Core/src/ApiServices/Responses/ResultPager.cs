/*
 * Walks the server's paginated results one page per call. Constructed with the first page URL,
 * each Next call downloads the page at NextUrl, stores the total Count and the following page URL,
 * and returns that page's results flagged as uploaded. An empty list comes back both when pages
 * run out and when a download fails; Count stays null until the first successful page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.Models;
using Microsoft.Extensions.Logging;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class ResultPager
    {
        private readonly ILogger<ResultPager> _logger;
        private readonly IResultClient _resultClient;

        public ResultPager(ILogger<ResultPager> logger, IResultClient resultClient, string startingUrl)
        {
            _logger = logger;
            _resultClient = resultClient;
            this.NextUrl = startingUrl;
        }

        public int? Count { get; private set; }

        public string NextUrl { get; private set; }


        public async Task<List<ApplicationResultModel>> Next()
        {
            if (NextUrl == null)
            {
                _logger.LogWarning("NextUrl null, no more result to load");
                return new List<ApplicationResultModel>();
            }
            
            // Not synchronized: overlapping calls read the same NextUrl and fetch the same page.
            var pagedDto =  await _resultClient.Download(NextUrl);

            // NextUrl is left unchanged on error, so the next call retries the same page.
            if (pagedDto.IsError)
            {
                _logger.LogWarning("Error loading paged results");
                return new List<ApplicationResultModel>();
            }
            
            Count = pagedDto.Count;
            NextUrl = pagedDto.Next;            
            return pagedDto.FromDTO();
        }
    }
}
