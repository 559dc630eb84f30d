/*
 * Contract for applying an app's look, its logo, accent colors and gradient, and reporting visual
 * updates.
 */
using System;
using System.Threading.Tasks;
using GameLauncher.Models.App;

namespace GameLauncher.Services.App;

public interface IAppVisualsService
{
    event EventHandler<AppInfo> VisualsUpdated;
    Task ApplyGameVisualsAsync(AppInfo appInfo);
    Task LoadGameLogoAsync(AppInfo appInfo);
    Task ApplyAccentColorsAndGradientAsync(AppInfo appInfo);
}
