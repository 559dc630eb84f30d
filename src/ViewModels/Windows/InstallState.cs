/*
 * States of an install view, including when no build exists.
 */
namespace GameLauncher.ViewModels.Windows;

public enum InstallState
{
    Loading,
    Ready,
    Error,
    NoBuild
}
