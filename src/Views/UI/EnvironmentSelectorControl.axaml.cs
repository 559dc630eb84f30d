/*
 * Fills a combo box with the app environments the current user may see and forwards the user's
 * choice to the main window's environment service. PopulateEnvironments rebuilds the items, each
 * holding its AppEnvironmentDto in Tag, then picks an index and writes that environment back to
 * CurrentSelectedEnvironment. While it does this, the SelectionChanged handler is removed and
 * added back afterwards. Dropdown_Environment_SelectionChanged reads the Tag, finds the
 * environment's position in the service's full Environments list and passes that to
 * ChangeEnvironmentAsync before raising EnvironmentSelectionChanged. Game settings clicks are
 * re-raised as GameSettingsClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI
{
    public partial class EnvironmentSelectorControl : UserControl, ILocalizable
    {
        /// <summary>
        /// Created in the constructor and set as the control's DataContext, so bindings in the
        /// markup resolve against it.
        /// </summary>
        private readonly EnvironmentSelectorViewModel _viewModel;
        
        // Public properties to access components from MainWindow
        public ComboBox DropdownEnvironment => Dropdown_Environment;
        public TextBlock EnvironmentTitleLabel => lbl_EnvironmentTitle;
        
        // Events to notify parent about selection changes
        public event EventHandler<SelectionChangedEventArgs>? EnvironmentSelectionChanged;
        
        public EnvironmentSelectorControl()
        {
            // Must run first: it creates the named controls that RefreshLocalization reads.
            InitializeComponent();
            LocalizationManager.Register(this);
            _viewModel = new EnvironmentSelectorViewModel();
            DataContext = _viewModel;
            RefreshLocalization();
        }
        
        /// <summary>
        /// Aggiorna le stringhe localizzate nell'interfaccia utente.
        /// </summary>
        public void RefreshLocalization()
        {
            // Follows the current language, so right-to-left languages mirror the control's
            // layout.
            FlowDirection = DesktopLocalization.CurrentFlowDirection;
            // Guards against the title label not being created yet, so the method can run at any
            // time after registration.
            if (lbl_EnvironmentTitle is not null)
            {
                // ToUpper without arguments uses the current culture's casing rules.
                lbl_EnvironmentTitle.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Environment).ToUpper();
            }
        }
        
        /// <summary>
        /// An async void handler, so the try block below is what keeps a failing environment change
        /// from escaping to the UI thread.
        /// </summary>
        public async void Dropdown_Environment_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            App.LogErrorToFile($"[EnvironmentSelector/EVENT] SelectionChanged triggered - sender: {sender?.GetType().Name}, SelectedIndex: {(sender as ComboBox)?.SelectedIndex}");

            // This event will be handled by the MainWindow instance
            if (sender is not ComboBox comboBox || comboBox.SelectedIndex < 0 ||
                Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                // A negative index happens when the items are cleared or nothing is selected; a
                // non-desktop lifetime has no MainWindow to reach the service through.
                App.LogErrorToFile($"[EnvironmentSelector/EVENT] Early return - ComboBox valid: {sender is ComboBox}, SelectedIndex: {(sender as ComboBox)?.SelectedIndex}, Desktop lifetime valid: {Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime}");
                return;
            }

            // The environment service lives on MainWindow, so any other window type ends the
            // handler.
            if (desktop.MainWindow is not MainWindow mainWindow)
            {
                App.LogErrorToFile("[EnvironmentSelector/EVENT] MainWindow is null");
                return;
            }

            App.LogErrorToFile("[EnvironmentSelector/EVENT] SelectedItem type: " + comboBox.SelectedItem?.GetType().Name);

            // The combo index cannot be used directly because the combo lists only the filtered
            // environments. For example, with Environments [Production, Staging (hidden, locked),
            // Dev] the combo shows Production and Dev, so Dev is combo index 1 but service index
            // 2.
            try
            {
                // IMPORTANTE: Prendi l'ambiente direttamente dal Tag, non dall'indice
                // Perché il Tag è stato impostato correttamente in PopulateEnvironments
                if (comboBox.SelectedItem is ComboBoxItem selectedItem && selectedItem.Tag is AppEnvironmentDto selectedEnvironment)
                {
                    App.LogErrorToFile($"[EnvironmentSelector/EVENT] Found environment in Tag: '{selectedEnvironment.DisplayName}' (ID: {selectedEnvironment.Id})");
                    
                    // Trova l'indice di questo ambiente nella lista completa ENVIRONMENTS
                    int environmentIndex = mainWindow.GameEnvironmentService.Environments
                        .FindIndex(e => e.Id == selectedEnvironment.Id);
                    
                    if (environmentIndex >= 0)
                    {
                        App.LogErrorToFile($"EnvironmentSelector: User selected '{selectedEnvironment.DisplayName}' (ID: {selectedEnvironment.Id}), found at index {environmentIndex} in ENVIRONMENTS list");
                        // Awaited before raising EnvironmentSelectionChanged, so subscribers run
                        // after the change has completed.
                        await mainWindow.GameEnvironmentService.ChangeEnvironmentAsync(environmentIndex);
                        
                        // Notify parent after changing the environment
                        EnvironmentSelectionChanged?.Invoke(sender, e);
                    }
                    else
                    {
                        App.LogErrorToFile($"EnvironmentSelector: ERROR - Could not find environment ID {selectedEnvironment.Id} in ENVIRONMENTS list");
                    }
                }
                else
                {
                    App.LogErrorToFile($"[EnvironmentSelector/EVENT] SelectedItem is not ComboBoxItem or Tag is not AppEnvironmentDto - SelectedItem: {comboBox.SelectedItem}, Tag: {(comboBox.SelectedItem as ComboBoxItem)?.Tag}");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, and the dropdown keeps the new
                // selection even though the change may not have happened.
                App.LogErrorToFile($"EnvironmentSelector: Exception changing environment - {ex.Message}\nStack trace: {ex.StackTrace}");
            }
        }
        
        /// <summary>
        /// Passes on the original sender and arguments unchanged.
        /// </summary>
        public void ShowGameSettingsClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Bubble the event to how was called before
            GameSettingsClicked?.Invoke(sender, e);
        }
        
        // Event to when showing settings clicked occurs (to bubble event to parent window)
        public event EventHandler<Avalonia.Interactivity.RoutedEventArgs>? GameSettingsClicked;

        /// <summary>
        /// Popola il ComboBox degli ambienti con i dati forniti e gestisce la selezione.
        /// </summary>
        public void PopulateEnvironments(List<AppEnvironmentDto> environments, MainWindow mainWindow, bool preserveCurrentSelection = true, GameLauncher.Models.App.AppInfo? currentApp = null)
        {
            App.LogErrorToFile($"[EnvironmentSelector/POPULATE] PopulateEnvironments called - Environments: {environments?.Count ?? 0}, PreserveSelection: {preserveCurrentSelection}");
            
            // With no environments, the existing items and selection are left as they are.
            if (environments == null || environments.Count == 0)
            {
                App.LogErrorToFile("[EnvironmentSelector/POPULATE] Environments null or empty, returning");
                return;
            }

            if (mainWindow == null)
            {
                App.LogErrorToFile("[EnvironmentSelector/POPULATE] MainWindow is null");
                return;
            }

            // Use current app from GameLibraryService if not explicitly provided
            if (currentApp == null)
            {
                // This may still be null; IsEnvironmentUnlocked then returns false, so every
                // hidden environment is filtered out. The null-forgiving operator below only
                // silences the compiler warning.
                currentApp = mainWindow.GameLibraryService?.CurrentApp;
            }

            // Filtra ambienti: mostra solo quelli abilitati e non nascosti
            // oppure quelli nascosti ma sbloccati per l'utente corrente
            App.LogErrorToFile($"EnvironmentSelector: PopulateEnvironments called. Total environments: {environments.Count}, preserveCurrentSelection: {preserveCurrentSelection}, CurrentSelectedEnvironment: {mainWindow.GameEnvironmentService.CurrentSelectedEnvironment?.DisplayName} (ID: {mainWindow.GameEnvironmentService.CurrentSelectedEnvironment?.Id})");
            
            // Keeps enabled environments that are either visible or unlocked for currentApp.
            var enabledEnvironments = environments
                .Where(e => e.IsEnabled && (!e.IsHidden || IsEnvironmentUnlocked(e, currentApp!)))
                .ToList();
            
            App.LogErrorToFile($"EnvironmentSelector: Filtered to {enabledEnvironments.Count} enabled environments: {string.Join(", ", enabledEnvironments.Select(e => $"{e.DisplayName}(ID:{e.Id})"))}");

            // Assicurati che ci sia almeno un ambiente di fallback
            if (enabledEnvironments.Count == 0)
            {
                // Used only when the filter left nothing. Production is matched by name, ignoring
                // case, and is taken even if it is disabled or hidden; without it, the whole input
                // list is shown, disabled entries included.
                var productionEnv = environments.FirstOrDefault(e => e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase));
                if (productionEnv != null)
                {
                    enabledEnvironments = new List<AppEnvironmentDto> { productionEnv };
                }
                else
                {
                    // Ultimo fallback: usa tutti gli ambienti
                    enabledEnvironments = environments;
                }
            }

            // Memorizza l'ID dell'ambiente correntemente selezionato (immutabile)
            long? currentEnvironmentId = null;
            // True only when the current environment's ID is in the input list with IsEnabled
            // false. A hidden, locked environment does not count as disabled and falls through to
            // the ID search below.
            bool currentEnvironmentIsDisabled = false;
            
            if (preserveCurrentSelection && mainWindow.GameEnvironmentService.CurrentSelectedEnvironment != null)
            {
                currentEnvironmentId = mainWindow.GameEnvironmentService.CurrentSelectedEnvironment.Id;
                
                // Verifica se l'ambiente corrente è disabilitato completamente
                var currentEnvDto = environments.FirstOrDefault(e => e.Id == currentEnvironmentId);
                currentEnvironmentIsDisabled = currentEnvDto != null && !currentEnvDto.IsEnabled;
                
                App.LogErrorToFile($"EnvironmentSelector: Preserving environment ID {currentEnvironmentId}, disabled: {currentEnvironmentIsDisabled}");
            }
        
            // Disconnect event handler to prevent cascade changes
            Dropdown_Environment.SelectionChanged -= Dropdown_Environment_SelectionChanged;
            
            // Clearing may reset SelectedIndex to -1; because the handler is detached, neither
            // this nor the index set below triggers ChangeEnvironmentAsync.
            Dropdown_Environment.Items.Clear();
            foreach (AppEnvironmentDto env in enabledEnvironments)
            {
                // Tag keeps the DTO itself, which the selection handler and
                // SetSelectedEnvironmentById read back.
                var item = new ComboBoxItem
                {
                    Content = env.DisplayName,
                    FontWeight = FontWeight.Bold,
                    FontFamily = new FontFamily("Montserrat"),
                    Tag = env // Store the original object to avoid later lookup
                };
                Dropdown_Environment.Items.Add(item);
            }

            if (Dropdown_Environment.Items.Count > 0)
            {
                // Determina quale ambiente selezionare
                int selectedIndex = 0; // Default per evitare warning null

                // If the previous environment is disabled and Production is not in the list, the
                // index stays at 0.
                if (currentEnvironmentIsDisabled)
                {
                    // Se l'ambiente precedente è disabilitato, torna a Production
                    var productionEnv = enabledEnvironments.FirstOrDefault(e => e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase));
                    if (productionEnv != null)
                    {
                        selectedIndex = enabledEnvironments.IndexOf(productionEnv);
                    }
                }
                else if (preserveCurrentSelection && currentEnvironmentId.HasValue)
                {
                    // Cerca l'ambiente per ID, non per clonazione, per evitare errori di null
                    bool found = false;
                    // Matches by ID against the filtered list. For example, with a current ID of 7
                    // and a list of IDs [1, 7, 9], index 1 is chosen; if 7 was filtered out, index
                    // 0 is used.
                    for (int i = 0; i < enabledEnvironments.Count; i++)
                    {
                        if (enabledEnvironments[i].Id == currentEnvironmentId.Value)
                        {
                            selectedIndex = i;
                            found = true;
                            App.LogErrorToFile($"EnvironmentSelector: Found matching environment at index {selectedIndex}: {enabledEnvironments[i].DisplayName}");
                            break;
                        }
                    }
                    
                    if (!found)
                    {
                        App.LogErrorToFile($"EnvironmentSelector: Could not find environment with ID {currentEnvironmentId} in enabled environments list. Defaulting to index 0.");
                    }
                }

                App.LogErrorToFile($"EnvironmentSelector: Setting dropdown to index {selectedIndex}");
                Dropdown_Environment.SelectedIndex = selectedIndex;
                
                // Aggiorna il CurrentSelectedEnvironment con l'ambiente selezionato
                if (selectedIndex < enabledEnvironments.Count)
                {
                    // Assigned directly rather than through ChangeEnvironmentAsync, so the
                    // service's stored choice matches the dropdown without going through a change
                    // of environment.
                    mainWindow.GameEnvironmentService.CurrentSelectedEnvironment = enabledEnvironments[selectedIndex];
                    App.LogErrorToFile($"EnvironmentSelector: Updated CurrentSelectedEnvironment to '{enabledEnvironments[selectedIndex].DisplayName}' (ID: {enabledEnvironments[selectedIndex].Id})");
                }
            }

            // Riconnetti l'event handler
            Dropdown_Environment.SelectionChanged += Dropdown_Environment_SelectionChanged;

            // Forces a layout pass so the rebuilt items and selection are measured right away.
            Dropdown_Environment.UpdateLayout();
        }

        /// <summary>
        /// Sets the selected environment in the dropdown
        /// </summary>
        public void SetSelectedEnvironment(string environmentName)
        {
            // Null or empty names leave the selection unchanged.
            if (string.IsNullOrEmpty(environmentName))
                return;

            // Compares the displayed text exactly and case-sensitively; the first match wins, and
            // no match leaves the selection unchanged. The SelectionChanged handler stays
            // attached, as PopulateEnvironments leaves it, so a new index runs the same path as a
            // user pick.
            for (int i = 0; i < Dropdown_Environment.Items.Count; i++)
            {
                if (Dropdown_Environment.Items[i] is ComboBoxItem item &&
                    item.Content?.ToString() == environmentName)
                {
                    Dropdown_Environment.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the selected environment by ID.
        /// </summary>
        public void SetSelectedEnvironmentById(long environmentId)
        {
            // Matches on the DTO stored in Tag, so two environments with the same display name are
            // still told apart. As above, a change of index goes through the SelectionChanged
            // handler.
            for (int i = 0; i < Dropdown_Environment.Items.Count; i++)
            {
                if (Dropdown_Environment.Items[i] is ComboBoxItem item &&
                    item.Tag is AppEnvironmentDto env &&
                    env.Id == environmentId)
                {
                    Dropdown_Environment.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Verifica se un ambiente è sbloccato per l'utente corrente
        /// </summary>
        private bool IsEnvironmentUnlocked(AppEnvironmentDto environment, Models.App.AppInfo appInfo)
        {
            // Without app information, every hidden environment is treated as locked.
            if (appInfo == null || environment == null) return false;
            // A visible environment needs no unlock; this check is redundant in the filter above
            // but keeps the method correct on its own.
            if (!environment.IsHidden) return true; // Non nascosto = sempre visibile
            // System environments are shown even when hidden.
            if (environment.IsSystem) return true; // Ambiente di sistema sempre sbloccato
            
            // Verifica se l'utente ha sbloccato questo ambiente
            if (appInfo.UnlockedEnvironmentIds != null && appInfo.UnlockedEnvironmentIds.Contains(environment.Id))
                return true;
            
            // A hidden, non-system environment is shown only if its ID appears in the app's
            // unlocked list.
            return false;
        }
    }
}
