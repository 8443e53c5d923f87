// Stand-in for the backend portal server (not to be had): the records of the seed file and of the
// in-memory state. Property names turn into the snake_case wire names the app reads.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Portal
{
    public class Seed
    {
        public ClientRecord Client { get; set; }
        public int AccessTokenSeconds { get; set; } = 3600;
        public string RegionName { get; set; } = "Local";
        public string PortalVersion { get; set; }
        public MotdRecord Motd { get; set; }
        public List<AppVersionRecord> AppVersions { get; set; } = new List<AppVersionRecord>();
        public Dictionary<string, string> SupportedDevices { get; set; } = new Dictionary<string, string>();
        public List<ReaderConfigurationRecord> ReaderConfigurations { get; set; } = new List<ReaderConfigurationRecord>();
        public List<DeviceRecord> Devices { get; set; } = new List<DeviceRecord>();
        public Dictionary<string, Dictionary<string, string>> Translations { get; set; } = new Dictionary<string, Dictionary<string, string>>();
        public Dictionary<string, PolicyRecord> Policies { get; set; } = new Dictionary<string, PolicyRecord>();
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<BatchRecord> Batches { get; set; } = new List<BatchRecord>();
        public List<JsonObject> Results { get; set; } = new List<JsonObject>();
    }

    public class ClientRecord
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    public class MotdRecord
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class AppVersionRecord
    {
        public string Platform { get; set; }
        public string Latest { get; set; }
        public string Minimum { get; set; }
        public string UpdateLink { get; set; }
    }

    public class ReaderConfigurationRecord
    {
        public string DeviceModel { get; set; }
        public string ReaderId { get; set; }
        public double InitialHFactor { get; set; }
    }

    /// <summary>DeviceParametersDTO on the wire.</summary>
    public class DeviceRecord
    {
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public List<DeviceTestTypeRecord> TestTypes { get; set; } = new List<DeviceTestTypeRecord>();
    }

    /// <summary>ParameterTestTypeDTO on the wire.</summary>
    public class DeviceTestTypeRecord
    {
        public int TestTypeId { get; set; }
        public double MappingParameterA { get; set; }
        public double MappingParameterB { get; set; }
        public double MappingParameterC { get; set; }
    }

    public class PolicyRecord
    {
        public string Title { get; set; }
        public string Version { get; set; }
        public string Text { get; set; }
    }

    /// <summary>BatchDTO on the wire.</summary>
    public class BatchRecord
    {
        public int Id { get; set; }
        public int TestType { get; set; }
        public double CalibrationParameterA { get; set; }
        public double CalibrationParameterB { get; set; }
        public double CalibrationParameterC { get; set; }
        public double CalibrationParameterD { get; set; }
        public string ProductId { get; set; }
        public string BatchNo { get; set; }
        public double LowerLimit { get; set; }
        public double UpperLimit { get; set; }
        public string ConcentrationUnits { get; set; }
        public string Description { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ExpiryDate { get; set; }
    }

    /// <summary>TestTypeModel on the wire.</summary>
    public class TestTypeRecord
    {
        public int TestTypeId { get; set; }
        public string TestTypeName { get; set; }
        public string TestTypeProductId { get; set; }
        public double ModerateThreshold { get; set; }
        public double HighThreshold { get; set; }
        public bool ShowResults { get; set; }
        public bool ResultsBlinded { get; set; }
        public int FrequencyNumber { get; set; }
        public int FrequencyUnit { get; set; }
        public DateTime? LastResultDate { get; set; }
    }

    public class ClinicRecord
    {
        public string ContactTel { get; set; }
        public string ContactEmail { get; set; }
        public string Address { get; set; }
        public bool PatientsCanEditDetails { get; set; }
    }

    public class PushRegistration
    {
        public string Token { get; set; }
        public string DeviceModel { get; set; }
        public string DevicePlatform { get; set; }
        public DateTime RegisteredAt { get; set; }
    }

    /// <summary>
    /// A portal account: patients, clinic users and development/QC users alike. Patients of a clinic
    /// user are listed by user id (a patient's id is its user id).
    /// </summary>
    public class UserRecord
    {
        public int Id { get; set; }
        public string UserType { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string LoginToken { get; set; }
        public bool IsActive { get; set; } = true;
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public bool AppEulaStatus { get; set; }
        public bool AppPrivacyStatus { get; set; }
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        public string TreatingPhysicianName { get; set; }
        public ClinicRecord Clinic { get; set; }
        public bool EmailNotifications { get; set; }
        public bool PushNotifications { get; set; }
        public List<TestTypeRecord> TestTypes { get; set; } = new List<TestTypeRecord>();
        public List<int> Patients { get; set; } = new List<int>();
        public List<PushRegistration> PushTokens { get; set; } = new List<PushRegistration>();
    }
}
