using System.Threading.Tasks;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// Reminders of the next test in the phone's calendar.
    /// </summary>
    public interface ICalendarService
    {
        /// <summary>
        /// Adds a recurring all-day event from the test type's last result date.
        /// </summary>
        Task<ECalendar> AddScheudledTestEvent(TestTypeModel testType);
    }
}
