using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using GameLauncher.Models;
using GameLauncher.Models.Dlc;
using GameLauncher.Services.Dlc;
using ReactiveUI;

namespace GameLauncher.ViewModels.Dlc;

/// <summary>
/// ViewModel for the DLC panel section.
/// Owns all DLC-display state.
/// </summary>
public sealed class DlcPanelSectionViewModel : ReactiveObject
{
    // ------------------------------------------------------------------
    // Backing fields
    // ------------------------------------------------------------------
    private IDlcService? _dlcService;
    private long _loadingAppId;

    private bool _hasDlc;
    private string _dlcCountBadge = string.Empty;

    // ------------------------------------------------------------------
    // Collections
    // ------------------------------------------------------------------

    /// <summary>The DLC items currently displayed.</summary>
    public ObservableCollection<DlcInfo> VisibleDlcItems { get; } = new();

    /// <summary>All DLC items loaded for the current game.</summary>
    public ObservableCollection<DlcInfo> AllDlcItems { get; } = new();

    // ------------------------------------------------------------------
    // Bindable properties
    // ------------------------------------------------------------------

    /// <summary>Whether any DLC exists for the currently selected game.</summary>
    public bool HasDlc
    {
        get => _hasDlc;
        set => this.RaiseAndSetIfChanged(ref _hasDlc, value);
    }

    /// <summary>Count badge text shown next to the section title.</summary>
    public string DlcCountBadge
    {
        get => _dlcCountBadge;
        set => this.RaiseAndSetIfChanged(ref _dlcCountBadge, value);
    }

    /// <summary>Command executed when the user clicks the interaction-url button on a DLC row.</summary>
    public ReactiveCommand<DlcInfo, Unit> OpenInteractionUrlCommand { get; }

    // ------------------------------------------------------------------
    // Constructor
    // ------------------------------------------------------------------
    public DlcPanelSectionViewModel()
    {
        OpenInteractionUrlCommand = ReactiveCommand.Create<DlcInfo>(OnOpenInteractionUrl);
    }

    // ------------------------------------------------------------------
    // Public API
    // ------------------------------------------------------------------

    /// <summary>
    /// Loads DLC entries from the service for the given app ID and updates
    /// <see cref="VisibleDlcItems"/> and <see cref="HasDlc"/>.
    /// </summary>
    public async Task LoadAsync(long appId, IDlcService dlcService)
    {
        _dlcService = dlcService;
        _loadingAppId = appId;
        try
        {
            var entries = await _dlcService.GetDlcManifestAsync(appId);
            // A load for a game picked since then has replaced this one.
            if (appId != _loadingAppId) return;
            // Clearing happens only after the fetch completes, so the previous game's rows stay
            // visible while the request is in flight.
            AllDlcItems.Clear();
            VisibleDlcItems.Clear();

            foreach (var dlc in entries)
            {
                // The same row instance goes into both collections, so per-row state is shared
                // between the full and the visible list.
                var row = new DlcInfo { Dlc = dlc };
                AllDlcItems.Add(row);
                VisibleDlcItems.Add(row);
            }

            HasDlc = AllDlcItems.Count > 0;
            // The badge is the bare count, e.g. 3 entries give "3"; an empty manifest gives "0",
            // unlike Clear, which sets the badge to empty.
            DlcCountBadge = AllDlcItems.Count.ToString();
        }
        catch (Exception ex)
        {
            // Only the message is logged, not the stack trace; the collections and the badge keep
            // whatever they held before the failure.
            App.LogErrorToFile($"[DlcPanelSectionViewModel] LoadAsync error: {ex.Message}");
            HasDlc = false;
        }
    }

    /// <summary>Clears all DLC state.</summary>
    public void Clear()
    {
        AllDlcItems.Clear();
        VisibleDlcItems.Clear();
        HasDlc = false;
        DlcCountBadge = string.Empty;
    }

    // ------------------------------------------------------------------
    // Commands
    // ------------------------------------------------------------------

    private void OnOpenInteractionUrl(DlcInfo dlcInfo)
    {
        // Rows without an interaction URL are ignored without any log entry.
        if (!dlcInfo.HasInteractionUrl) return;
        try
        {
            Models.Utility.OpenURL(dlcInfo.Dlc.InteractionUrl);
        }
        catch (Exception ex)
        {
            // The error is caught here so the command does not fault.
            App.LogErrorToFile($"[DlcPanelSectionVM] Failed to open interaction URL: {ex.Message}");
        }
    }
}
