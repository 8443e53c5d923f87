/*
 * Role checks on the session's UserType, each paired with a negated form. The roles nest.
 * Development users pass the clinic, QC and development checks. QC users pass the clinic and QC
 * checks. Clinical users pass only the clinic check. Patient users pass only the patient check.
 */
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Extensions
{
    public static class SessionServiceExtension
    {
        public static bool IsClinicUser(this ISessionService sessionService)
        {
            // Any UserType not listed here yields false.
            return sessionService.UserType switch
            {
                UserType.CLINICAL_USER => true,
                UserType.DEVELOPMENT_USER => true,
                UserType.QC_USER => true,
                _ => false
            };
        }

        public static bool IsNotClinicUser(this ISessionService sessionService)
        {
            return !sessionService.IsClinicUser();
        }

        public static bool IsQCUser(this ISessionService sessionService)
        {
            // Clinical users are excluded, so QC access is narrower than clinic access.
            return sessionService.UserType switch
            {
                UserType.DEVELOPMENT_USER => true,
                UserType.QC_USER => true,
                _ => false
            };
        }

        public static bool IsNotQCUser(this ISessionService sessionService)
        {
            return !sessionService.IsQCUser();
        }

        public static bool IsDevelopmentUser(this ISessionService sessionService)
        {
            return sessionService.UserType == UserType.DEVELOPMENT_USER;
        }

        public static bool IsNotDevelopmentUser(this ISessionService sessionService)
        {
            return !sessionService.IsDevelopmentUser();
        }

        public static bool IsPatientUser(this ISessionService sessionService)
        {
            return sessionService.UserType == UserType.PATIENT_USER;
        }

        public static bool IsNotPatientUser(this ISessionService sessionService)
        {
            return !sessionService.IsPatientUser();
        }
    }
}
