/*
 * Maps batch DTOs from the API into local Batch models, either singly or for every item in a
 * paginated response.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Extensions
{
    public static class BatchConverter
    {
        /// <summary>
        /// The DTO's Id is stored as RemoteId. The remaining fields copy across one to one.
        /// </summary>
        public static Batch FromDTO(this BatchDTO model) =>
            new Batch
            {
                RemoteId = model.Id,
                A = model.A,
                B = model.B,
                C = model.C,
                D = model.D,
                ProductId = model.ProductId,
                BatchNumber = model.BatchNumber,
                LowerLimit = model.LowerLimit,
                UpperLimit = model.UpperLimit,
                Unit = model.Unit,
                Description = model.Description,
                CreationDate = model.CreationDate,
                ExpiryDate = model.ExpiryDate,
            };

        /// <summary>
        /// Converts only the Results of the current page and keeps their order. The paging fields
        /// are dropped.
        /// </summary>
        public static List<Batch> FromDTO(this BasePaginatedModel<BatchDTO> dto) =>
            dto.Results.Select(resultDTO => FromDTO(resultDTO)).ToList();
    }
}
