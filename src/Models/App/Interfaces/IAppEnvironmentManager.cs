using GameLauncher.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GameLauncher.Models.App.Interfaces;

/// <summary>
/// Interface for managing game environments
/// </summary>
public interface IAppEnvironmentManager
{
    /// <summary>
    /// Sets the main window reference for this manager
    /// </summary>
    void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel);

    /// <summary>
    /// List of available environments for the selected game
    /// </summary>
    List<AppEnvironmentDto> Environments { get; set; }

    /// <summary>
    /// Currently selected environment
    /// </summary>
    AppEnvironmentDto CurrentSelectedEnvironment { get; set; }

    /// <summary>
    /// Whether to show hidden environments
    /// </summary>
    bool ShowHiddenEnvironments { get; set; }

    /// <summary>
    /// Current main app executable path for the selected environment
    /// </summary>
    string CurrentMainAppExecutable { get; set; }

    /// <summary>
    /// Whether the secondary executable is selected
    /// </summary>
    bool IsSecondaryExecutableSelected { get; set; }

    /// <summary>
    /// Gets or sets the main application directory for the current environment
    /// </summary>
    string MainAppDirectory { get; set; }

    /// <summary>
    /// Gets or sets the URL for retrieving version information for the main application
    /// </summary>
    string MainAppVersionInfoUrl { get; set; }

    /// <summary>
    /// Indicates if this is the first time loading the environment
    /// </summary>
    bool IsFirstTimeLoadEnvironment { get; set; }

    /// <summary>
    /// Occurs when an environment is fully loaded
    /// </summary>
    event EventHandler<AppEnvironmentDto> EnvironmentLoaded;

    /// <summary>
    /// Loads the environment for the selected game
    /// </summary>
    Task LoadEnvironmentAsync(AppInfo appInfo);

    /// <summary>
    /// Restores the last environment for the app
    /// </summary>
    Task<long?> RestoreLastEnvironmentAsync(AppInfo appInfo);

    /// <summary>
    /// Updates the main app directory based on the selected environment
    /// </summary>
    void UpdateMainAppDirectory(AppInfo appInfo);

    /// <summary>
    /// Updates the version info URL based on the selected environment
    /// </summary>
    void UpdateVersionInfoUrl(AppInfo appInfo, AppEnvironmentDto selectedEnvironment);

    /// <summary>
    /// Initializes the executable selection for this environment
    /// </summary>
    void InitializeExecutableSelection(AppInfo appInfo);

    /// <summary>
    /// Changes the current environment by index
    /// </summary>
    Task ChangeEnvironmentAsync(int index);

    /// <summary>
    /// Updates the selected executable
    /// </summary>
    void UpdateSelectedExecutable(bool useSecondary);
}
