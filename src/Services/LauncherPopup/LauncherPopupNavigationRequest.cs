/*
 * Carries one popup button's navigation choice: a required action, fixed at construction, and an
 * optional target value, both init-only.
 */
using System;
using Microsoft.Extensions.Logging;
using GameLauncher.Models.LauncherPopup;
using GameLauncher.ViewModels;
using Avalonia.Controls.ApplicationLifetimes;

namespace GameLauncher.Services.LauncherPopup
{
    public sealed class LauncherPopupNavigationRequest
    {
        public required PopupButtonAction Action { get; init; }
        public string? TargetValue { get; init; }
    }
}
