/*
 * Calendar events reply; the list stays null unless assigned.
 */
using System.Collections.Generic;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class CalendarResponse : BaseResponse
    {
        public List<CalendarEvent> CalendarEvents { get; set; }
    }
}
