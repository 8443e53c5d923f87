/*
 * Adds a recurring all-day calendar event reminding the user to repeat a test, starting at its
 * last result date and repeating at its frequency. On Android it first requests calendar-write
 * permission and returns NoPermissions if that is not granted; other platforms skip the check.
 */
using System;
using MvvmCross;
using System.Threading.Tasks;
using Ralvolix.Core.Interfaces;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using MvvmCross.Localization;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Services;

public class CalendarService : ICalendarService
{
	private readonly ISaveEventService _saveEventService;
	private readonly IMvxTextProvider _textProvider;

	public CalendarService(ISaveEventService saveEventService, IMvxTextProvider textProvider)
	{
		_saveEventService = saveEventService;
		_textProvider = textProvider;
	}


	public async Task<ECalendar> AddScheudledTestEvent(TestTypeModel testType)
	{
		if (testType.LastResultDate == null)
			throw new ArgumentException("LastResultDate cannot be null", nameof(testType));

		if(Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android)
		{
			await Permissions.RequestAsync<Permissions.CalendarWrite>();
			// Checked again after the request because the user may have denied it.
			if (await Permissions.CheckStatusAsync<Permissions.CalendarWrite>() != PermissionStatus.Granted)
				return ECalendar.NoPermissions;
		}

		// This class's name is the typeKey, so the lookup key is
		// "CalendarService.EventTitleTemplate", formatted with the test name.
		var finalResponse = await _saveEventService.AddEventToCalendar(new CalendarEvent
		{
			AllDay = true,
			Name = _textProvider.GetText("Ralvolix.Core", GetType().Name, "EventTitleTemplate", testType.Name),
			Description = _textProvider.GetText("Ralvolix.Core", GetType().Name, "EventDescriptionTemplate", testType.Name),
			Interval = testType.FrequencyNumber,
			Frequency = testType.FrequencyUnit,
			Start = testType.LastResultDate.Value
		});

		return finalResponse;
	}
}
