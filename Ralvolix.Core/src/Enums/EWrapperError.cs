namespace Ralvolix.Core.Enums
{
    /// <summary>
    /// Outcome reported to the partner app when control returns to it. The numbers are what the
    /// platform service passes on. MainActivity also reports 101, which has no name here, when the
    /// launch data lacks a required field.
    /// </summary>
    public enum EWrapperError
    {
        Success = 0,
        Cancelled = 1,
        AuthenticationFailure = 2,
        DeclinedAgreements = 3
    }
}
