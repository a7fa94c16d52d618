/*
 * Declares four enums for gender, error severity, resource flow direction and progression status,
 * each with Undefined as its first, zero-valued member.
 */
namespace GameAnalyticsSDK
{
#pragma warning disable
    public enum GAGender
    {
        Undefined,
        male,
        female
    }

    public enum GAErrorSeverity
    {
        Undefined,
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }

    public enum GAResourceFlowType
    {
        Undefined,
        Source,
        Sink
    }

    public enum GAProgressionStatus
    {
        Undefined,
        Start,
        Complete,
        Fail
    }

#pragma warning restore
}
