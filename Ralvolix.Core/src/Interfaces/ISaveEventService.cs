using System.Threading.Tasks;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// The platform side of writing an event to the phone's calendar.
    /// </summary>
    public interface ISaveEventService
    {
        Task<ECalendar> AddEventToCalendar(CalendarEvent calendarEvent);
    }
}
