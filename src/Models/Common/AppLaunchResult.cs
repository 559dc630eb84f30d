/*
 * Describes a launch outcome: a success flag, a failure reason and a message, all set only at
 * initialization.
 */
namespace GameLauncher.Models.Common;

public enum LaunchFailureReason
{
    None,
    ExecutableNotFound,
    UacCancelled,
    ProcessStartFailed
}

/// <summary>
/// What IAppExecutionService.LaunchGameAsync reports.
/// </summary>
public class AppLaunchResult
{
    public bool Success { get; init; }
    public LaunchFailureReason FailureReason { get; init; }
    public string ErrorMessage { get; init; }
}
