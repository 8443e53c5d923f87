/*
 * Maps the user profile JSON onto properties. Newtonsoft throws during deserialization when a
 * property marked JsonRequired is absent, so those fields must be sent, while email, telephone,
 * settings, physician, clinic, test types and notification flags may be omitted.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralvolix.Core.Models
{
	public class UserData
	{
		[JsonRequired]
		public int Id { get; set; }
		[JsonRequired]
		public UserType UserType { get; set; }
		[JsonRequired]
		public string Username { get; set; }
		[JsonRequired]
		public string FirstName { get; set; }
		[JsonRequired]
		public string LastName { get; set; }
		public string Email { get; set; }
		public string Telephone { get; set; }
		[JsonRequired]
		public bool AppEulaStatus { get; set; }
		[JsonRequired]
		public string AppEulaLink { get; set; }
		[JsonRequired]
		public bool AppPrivacyStatus { get; set; }
		[JsonRequired]
		public string AppPrivacyLink { get; set; }
		public Dictionary<string, string> Settings { get; set; }
		public string TreatingPhysicianName { get; set; }
		/// <summary>
		/// Read from the JSON field "clinic".
		/// </summary>
		[JsonProperty("clinic")]
		public ClinicData ClinicInfo { get; set; }
		public List<TestTypeModel> TestTypes {  get; set; }
		public bool EmailNotifications { get; set; }
		public bool PushNotifications { get; set; }
	}
}
