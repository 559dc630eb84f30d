/*
 * Lists an app's DLC by merging the service's manifest with persisted per-DLC state, and turns
 * each item's IsEnabled toggle into a confirm-then-install or confirm-then-uninstall flow.
 * LoadDlcAsync must run first: it fills DlcItems and subscribes OnDlcItemPropertyChanged to every
 * item, and that subscription is what drives installs and uninstalls, while Cleanup removes it. An
 * install fetches VersionInfo.info from the DLC's build URL, hands it to a DownloadManager, then
 * marks the item installed and saves the whole list through IDlcService. An uninstall deletes the
 * folder on a worker thread and saves the same way. The view answers ConfirmInteraction and
 * ShowFolderPicker and closes the window on CloseRequested.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.Dlc;
using GameLauncher.Services.Dlc;
using ReactiveUI;
using IoPath = System.IO.Path;

namespace GameLauncher.ViewModels.Windows;

public sealed class DlcManagerWindowViewModel : ReactiveObject
{
    /// <summary>
    /// Both fields stay null when the parameterless constructor is used, which is why each async
    /// method checks them before doing anything.
    /// </summary>
    private readonly AppInfo _appInfo;
    private readonly IDlcService _dlcService;
    private bool _isLoading;
    private bool _isEmpty;
    private string _appTitle = string.Empty;
    private string _dlcCountText = string.Empty;

    public ObservableCollection<DlcInfo> DlcItems { get; } = [];
    public Interaction<string, bool> ConfirmInteraction { get; } = new();
    /// <summary>
    /// Receives the DLC title and returns the chosen folder; a null or empty result is treated as a
    /// cancelled pick.
    /// </summary>
    public Interaction<string, string?> ShowFolderPicker { get; } = new();
    public bool IsLoading { get => _isLoading; set => this.RaiseAndSetIfChanged(ref _isLoading, value); }
    public bool IsEmpty { get => _isEmpty; set => this.RaiseAndSetIfChanged(ref _isEmpty, value); }
    public string AppTitle { get => _appTitle; set => this.RaiseAndSetIfChanged(ref _appTitle, value); }
    public string DlcCountText { get => _dlcCountText; set => this.RaiseAndSetIfChanged(ref _dlcCountText, value); }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<DlcInfo, Unit> UpdateDlcCommand { get; }
    public ReactiveCommand<DlcInfo, Unit> OpenInstallFolderCommand { get; }
    public ReactiveCommand<DlcInfo, Unit> OpenInteractionUrlCommand { get; }
    public event EventHandler? CloseRequested;

    /// <summary>
    /// Creates only the commands. Without an AppInfo and service, LoadDlcAsync just reports empty
    /// and every action returns early.
    /// </summary>
    public DlcManagerWindowViewModel()
    {
        CloseCommand = ReactiveCommand.Create(OnClose);
        UpdateDlcCommand = ReactiveCommand.CreateFromTask<DlcInfo>(OnUpdateDlcAsync);
        OpenInstallFolderCommand = ReactiveCommand.Create<DlcInfo>(OnOpenInstallFolder);
        OpenInteractionUrlCommand = ReactiveCommand.Create<DlcInfo>(OnOpenInteractionUrl);
    }

    /// <summary>
    /// Chains to this() so the commands exist. A null appInfo throws, but a null dlcService is
    /// accepted and later disables loading and saving.
    /// </summary>
    public DlcManagerWindowViewModel(AppInfo appInfo, IDlcService dlcService) : this()
    {
        _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
        _dlcService = dlcService;
        AppTitle = appInfo.App?.Title ?? "Unknown App";
    }

    public async Task LoadDlcAsync()
    {
        if (_appInfo?.App == null || _dlcService == null)
        {
            IsEmpty = true;
            return;
        }

        IsLoading = true;
        IsEmpty = false;

        try
        {
            // Both service calls finish before Clear, so if either one throws, the previous items
            // stay in the list while IsEmpty is set to true.
            var dlcManifest = await _dlcService.GetDlcManifestAsync(_appInfo.App.Id);
            var persistedState = await _dlcService.LoadDlcStateAsync(_appInfo.App.Id);

            DlcItems.Clear();

            // The app environment named "Production", matched case-insensitively; it is null when
            // there is no such entry or no list.
            var currentEnv = _appInfo.App.Environments?
                .FirstOrDefault(e => e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase));

            foreach (var dlc in dlcManifest)
            {
                var item = new DlcInfo { Dlc = dlc };

                // Prefers the DLC environment whose EnvironmentId matches Production's Id, and
                // otherwise falls back to the first one listed. With no environments, the URL,
                // size and server version stay unset, and a later install stops at the
                // BuildBaseUrl check.
                var env = dlc.Environments?
                    .FirstOrDefault(e => currentEnv != null && e.EnvironmentId == currentEnv.Id)
                    ?? dlc.Environments?.FirstOrDefault();

                if (env != null)
                {
                    item.BuildBaseUrl = env.BuildBaseUrl;
                    item.FileSizeInBytes = env.UncompressedFileSizeInBytes;
                    item.ServerPatchVersion = env.PatchVersion;
                    App.LogErrorToFile(
                        $"[DlcManagerVM] DLC '{dlc.Title}' size: {env.UncompressedFileSizeInBytes} bytes, ServerPV: {item.ServerPatchVersion}, SizeText: {item.SizeText}, InstallMode: {dlc.InstallMode}");
                }

                // Persisted entries are matched by Dlc.Id and the first match wins. A DLC with no
                // saved entry keeps the DlcInfo defaults.
                var persisted = persistedState.FirstOrDefault(s => s.Dlc.Id == dlc.Id);
                if (persisted != null)
                {
                    item.IsEnabled = persisted.IsEnabled;
                    item.IsInstalled = persisted.IsInstalled;
                    item.InstallPath = persisted.InstallPath;
                    item.InstalledPatchVersion = persisted.InstalledPatchVersion;
                }

                // Subscribing only after the saved IsEnabled value is copied keeps that assignment
                // from raising an install prompt.
                item.PropertyChanged += OnDlcItemPropertyChanged;
                DlcItems.Add(item);
            }

            // For example, 0 items gives "0 DLCs", 1 gives "1 DLC" and 3 gives "3 DLCs".
            DlcCountText = DlcItems.Count == 1 ? "1 DLC" : $"{DlcItems.Count} DLCs";
            IsEmpty = DlcItems.Count == 0;
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[DlcManagerVM] LoadDlcAsync error: {ex.Message}");
            IsEmpty = true;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Reacts only to IsEnabled changes. Turning it on asks to install, with update wording when
    /// HasUpdate is set, and turning it off asks to uninstall; a declined prompt sets the toggle
    /// back.
    /// </summary>
    private async void OnDlcItemPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(DlcInfo.IsEnabled) || sender is not DlcInfo dlcInfo)
            return;

        if (dlcInfo.IsEnabled)
        {
            var title = dlcInfo.HasUpdate
                ? $"An update is available for '{dlcInfo.Dlc.Title}'. Do you want to update?"
                : $"Do you want to download and install '{dlcInfo.Dlc.Title}'?";

            var confirmed = await ConfirmInteraction.Handle(title);
            if (!confirmed)
            {
                RevertToggle(dlcInfo, false);
                return;
            }

            await InstallDlcAsync(dlcInfo);
        }
        else
        {
            var title = $"Do you want to uninstall '{dlcInfo.Dlc.Title}'? This will delete all downloaded files.";
            var confirmed = await ConfirmInteraction.Handle(title);
            if (!confirmed)
            {
                RevertToggle(dlcInfo, true);
                return;
            }

            await UninstallDlcAsync(dlcInfo);
        }
    }

    /// <summary>
    /// Detaching around the assignment stops the reverted value from re-entering
    /// OnDlcItemPropertyChanged and raising a second prompt.
    /// </summary>
    private void RevertToggle(DlcInfo dlcInfo, bool value)
    {
        dlcInfo.PropertyChanged -= OnDlcItemPropertyChanged;
        dlcInfo.IsEnabled = value;
        dlcInfo.PropertyChanged += OnDlcItemPropertyChanged;
    }

    private async Task InstallDlcAsync(DlcInfo dlcInfo)
    {
        if (_appInfo?.App == null || _dlcService == null)
            return;

        // Without a build URL there is nothing to fetch, so the toggle goes back to off.
        if (string.IsNullOrEmpty(dlcInfo.BuildBaseUrl))
        {
            LogMessage($"No BuildBaseUrl for DLC '{dlcInfo.Dlc.Title}'");
            RevertToggle(dlcInfo, false);
            return;
        }

        LogMessage($"DLC '{dlcInfo.Dlc.Title}' InstallMode: {dlcInfo.Dlc.InstallMode}, InstallPath: '{dlcInfo.InstallPath}'");

        // Independent DLC go to a location the user picks. A saved path equal to the Subfolder
        // default counts as unset, so the user is asked again.
        if (dlcInfo.Dlc.InstallMode == DlcInstallMode.Independent)
        {
            bool notSet = string.IsNullOrEmpty(dlcInfo.InstallPath);
            if (!notSet)
            {
                var defaultPath = GetDefaultSubfolderPath(dlcInfo);
                if (!string.IsNullOrEmpty(defaultPath) &&
                    string.Equals(dlcInfo.InstallPath, defaultPath, StringComparison.OrdinalIgnoreCase))
                {
                    LogMessage("Saved path matches Subfolder default — clearing for Independent mode");
                    dlcInfo.InstallPath = null;
                    notSet = true;
                }
            }

            if (notSet)
            {
                var selectedFolder = await ShowFolderPicker.Handle(dlcInfo.Dlc.Title);
                if (string.IsNullOrEmpty(selectedFolder))
                {
                    LogMessage($"User cancelled folder selection for DLC '{dlcInfo.Dlc.Title}'");
                    RevertToggle(dlcInfo, false);
                    return;
                }

                // The folder is named by Slug, or by the invariant Id when Slug is empty; picking
                // D:\Games with slug "pack" gives D:\Games\pack.
                var folderName = !string.IsNullOrEmpty(dlcInfo.Dlc.Slug)
                    ? dlcInfo.Dlc.Slug
                    : dlcInfo.Dlc.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                dlcInfo.InstallPath = IoPath.Combine(selectedFolder, folderName);
            }
        }

        // For Subfolder mode this always recomputes the default and ignores any saved path.
        var installPath = GetDlcInstallPath(dlcInfo);
        // Trimming the trailing slash means a base URL with or without one yields exactly one
        // slash before VersionInfo.info.
        var versionInfoUrl = dlcInfo.BuildBaseUrl!.TrimEnd('/') + "/VersionInfo.info";
        LogMessage($"Installing DLC '{dlcInfo.Dlc.Title}' to '{installPath}'");
        LogMessage($"BuildBaseUrl: '{dlcInfo.BuildBaseUrl}'");
        LogMessage($"VersionInfoUrl: '{versionInfoUrl}'");

        // These flags are set before the try block, so the finally block clears IsDownloading
        // whether the install succeeds or fails. The early returns above never set it.
        dlcInfo.IsDownloading = true;
        dlcInfo.DownloadProgress = 0;
        dlcInfo.InstallPath = installPath;

        try
        {
            Directory.CreateDirectory(installPath);

            // A new client is created for each install; the 30-second timeout covers only the
            // VersionInfo request made here.
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(30);
            client.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");
            var versionInfoXml = await client.GetStringAsync(versionInfoUrl);

            var versionInfo = GameLauncherCore.PatchUtils.DeserializeXMLToVersionInfo(versionInfoXml)
                ?? throw new InvalidOperationException($"Failed to parse VersionInfo for DLC '{dlcInfo.Dlc.Title}'");

            LogMessage($"VersionInfo.BaseDownloadURL: '{versionInfo.BaseDownloadURL}'");
            // Replaces whatever base URL the XML declares, so files are downloaded from the same
            // build location the VersionInfo came from.
            versionInfo.BaseDownloadURL = dlcInfo.BuildBaseUrl.TrimEnd('/') + "/";
            LogMessage($"Overridden BaseDownloadURL: '{versionInfo.BaseDownloadURL}'");

            // A per-DLC cache folder keyed by Id holds checksums.json, which is passed to the
            // download manager.
            var cacheDir = IoPath.Combine(Utility.GetAppDataCacheDirectory(), "DLC", dlcInfo.Dlc.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Directory.CreateDirectory(cacheDir);
            var checksumPath = IoPath.Combine(cacheDir, "checksums.json");

            var downloadManager = new GameLauncherCore.DownloadMonitor.Services.DownloadManager(LogMessage, 20);
            // Each progress report is posted to the Avalonia UI thread before DownloadProgress is
            // set, because the item is bound to the view.
            downloadManager.ProgressChanged += (_, progress) =>
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    dlcInfo.DownloadProgress = progress.OverallProgressPercentage;
                });
            };

            // The download is identified as "dlc_<Id>" and has no cancellation token.
            await downloadManager.StartDownloadFromVersionInfoAsync(
                $"dlc_{dlcInfo.Dlc.Id}",
                dlcInfo.Dlc.Title,
                installPath,
                versionInfo,
                checksumPath,
                cancellationToken: default);

            // Recording the server patch version as installed marks this build as the current one.
            // The whole list is then saved, not just this item.
            dlcInfo.IsInstalled = true;
            dlcInfo.InstalledPatchVersion = dlcInfo.ServerPatchVersion;
            dlcInfo.DownloadProgress = 100;
            LogMessage($"DLC '{dlcInfo.Dlc.Title}' installed successfully (PV: {dlcInfo.InstalledPatchVersion})");
            await SaveStateAsync();
        }
        catch (Exception ex)
        {
            // A failure turns the toggle back to off; IsInstalled is left as it was and nothing
            // already written to the folder is removed.
            LogMessage($"DLC '{dlcInfo.Dlc.Title}' install failed: {ex.Message}");
            RevertToggle(dlcInfo, false);
        }
        finally
        {
            dlcInfo.IsDownloading = false;
        }
    }

    private async Task UninstallDlcAsync(DlcInfo dlcInfo)
    {
        if (_dlcService == null || _appInfo?.App == null)
            return;

        // Uses the saved path when there is one, otherwise the computed default. A missing folder
        // is simply marked uninstalled and saved.
        var installDir = dlcInfo.InstallPath ?? GetDlcInstallPath(dlcInfo);
        if (!Directory.Exists(installDir))
        {
            dlcInfo.IsInstalled = false;
            await SaveStateAsync();
            return;
        }

        dlcInfo.IsUninstalling = true;

        try
        {
            // The delete runs on the thread pool. Its errors are caught and only logged inside, so
            // the item is still marked uninstalled and the state saved even if files remain.
            await Task.Run(() =>
            {
                try
                {
                    Directory.Delete(installDir, recursive: true);
                }
                catch (Exception ex)
                {
                    LogMessage($"Failed to delete DLC directory '{installDir}': {ex.Message}");
                }
            });

            dlcInfo.IsInstalled = false;
            dlcInfo.InstalledPatchVersion = null;
            dlcInfo.DownloadProgress = 0;
            LogMessage($"DLC '{dlcInfo.Dlc.Title}' uninstalled from '{installDir}'");
            await SaveStateAsync();
        }
        catch (Exception ex)
        {
            LogMessage($"UninstallDlcAsync error: {ex.Message}");
        }
        finally
        {
            dlcInfo.IsUninstalling = false;
        }
    }

    /// <summary>
    /// Resolution order: Subfolder mode always uses the default; otherwise the saved path is used,
    /// falling back to the default when it is empty.
    /// </summary>
    private string GetDlcInstallPath(DlcInfo dlcInfo)
    {
        if (dlcInfo.Dlc.InstallMode == DlcInstallMode.Subfolder)
            return GetDefaultSubfolderPath(dlcInfo);

        if (!string.IsNullOrEmpty(dlcInfo.InstallPath))
            return dlcInfo.InstallPath;

        return GetDefaultSubfolderPath(dlcInfo);
    }

    private string GetDefaultSubfolderPath(DlcInfo dlcInfo)
    {
        // Returns an empty string with no app; GetDlcInstallPath passes this through, and
        // OnOpenInstallFolder then treats it as a missing folder.
        if (_appInfo?.App == null)
            return string.Empty;

        var currentEnv = _appInfo.App.Environments?
            .FirstOrDefault(e => e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase));
        var appInstallFolder = _appInfo.GetFullInstallPathForEnvironment(currentEnv);

        // SubfolderPath is trimmed, both slash kinds become the platform separator, and leading
        // separators are stripped so Path.Combine keeps the result under the app folder. For
        // example, " /Mods\Pack " becomes Mods\Pack on Windows.
        if (!string.IsNullOrWhiteSpace(dlcInfo.Dlc.SubfolderPath))
        {
            var relativePath = dlcInfo.Dlc.SubfolderPath.Trim()
                .Replace('\\', IoPath.DirectorySeparatorChar)
                .Replace('/', IoPath.DirectorySeparatorChar)
                .TrimStart(IoPath.DirectorySeparatorChar);

            // Any path containing ".." is ignored and falls through to the DLC/<slug or id>
            // default.
            if (!relativePath.Contains("..", StringComparison.Ordinal))
                return IoPath.Combine(appInstallFolder, relativePath);
        }

        var folderName = !string.IsNullOrEmpty(dlcInfo.Dlc.Slug)
            ? dlcInfo.Dlc.Slug
            : dlcInfo.Dlc.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return IoPath.Combine(appInstallFolder, "DLC", folderName);
    }

    private void OnOpenInstallFolder(DlcInfo dlcInfo)
    {
        var path = GetDlcInstallPath(dlcInfo);
        // An empty or missing folder is only logged, and nothing is opened.
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            LogMessage($"Install folder does not exist: '{path}'");
            return;
        }

        try
        {
            // UseShellExecute hands the folder path to the operating system shell, which opens it
            // in the default file browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            LogMessage($"Failed to open install folder: {ex.Message}");
        }
    }

    private void OnOpenInteractionUrl(DlcInfo dlcInfo)
    {
        // Does nothing unless the item reports an interaction URL; a failure to open it is only
        // logged.
        if (!dlcInfo.HasInteractionUrl)
            return;

        try
        {
            Utility.OpenURL(dlcInfo.Dlc.InteractionUrl!);
        }
        catch (Exception ex)
        {
            LogMessage($"Failed to open interaction URL: {ex.Message}");
        }
    }

    private async Task SaveStateAsync()
    {
        if (_dlcService == null || _appInfo?.App == null)
            return;

        // Sends every item in DlcItems, so each save rewrites the full state for the app.
        await _dlcService.SaveDlcStateAsync(_appInfo.App.Id, DlcItems.ToList());
    }

    /// <summary>
    /// Detaches the toggle handlers so later IsEnabled changes cause no prompts; the items stay in
    /// the collection.
    /// </summary>
    public void Cleanup()
    {
        foreach (var item in DlcItems)
            item.PropertyChanged -= OnDlcItemPropertyChanged;
    }

    private void OnClose()
    {
        // Raises CloseRequested only; closing the window is left to whoever subscribes.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Acts only when HasUpdate is true and reuses InstallDlcAsync without touching IsEnabled. If
    /// that install fails, the toggle is still turned off.
    /// </summary>
    private async Task OnUpdateDlcAsync(DlcInfo dlcInfo)
    {
        if (dlcInfo.HasUpdate)
        {
            var title = $"An update is available for '{dlcInfo.Dlc.Title}'. Do you want to update?";
            var confirmed = await ConfirmInteraction.Handle(title);
            if (confirmed)
                await InstallDlcAsync(dlcInfo);
        }
    }

    /// <summary>
    /// Every message, including progress and success notes, goes through App.LogErrorToFile with
    /// the "[DlcManagerVM]" prefix.
    /// </summary>
    private static void LogMessage(string message)
    {
        App.LogErrorToFile($"[DlcManagerVM] {message}");
    }
}
