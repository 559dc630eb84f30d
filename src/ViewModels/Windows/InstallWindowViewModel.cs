using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncherCore;
using ReactiveUI;

namespace GameLauncher.ViewModels.Windows;

/// <summary>
/// The install or update dialog: the build the VersionInfo URL describes, its size and the
/// folder it goes into.
/// </summary>
public class InstallWindowViewModel : ReactiveObject
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly string _versionInfoUrl;
    private InstallState _state;
    private string _sizeText = "";
    private string _installFolder;
    private string _errorText = "";

    public InstallWindowViewModel(AppInfo appInfo, string versionInfoUrl, string installFolder)
    {
        _versionInfoUrl = versionInfoUrl;
        _installFolder = installFolder;
        Title = appInfo.App.Title;
    }

    public string Title { get; }
    public VersionInfo VersionInfo { get; private set; }

    public InstallState State
    {
        get => _state;
        private set
        {
            this.RaiseAndSetIfChanged(ref _state, value);
            this.RaisePropertyChanged(string.Empty);
        }
    }

    public bool IsLoading => State == InstallState.Loading;
    public bool IsReady => State == InstallState.Ready;
    public bool IsError => State == InstallState.Error;
    public bool IsNoBuild => State == InstallState.NoBuild;
    public string SizeText { get => _sizeText; private set => this.RaiseAndSetIfChanged(ref _sizeText, value); }
    public string InstallFolder { get => _installFolder; set => this.RaiseAndSetIfChanged(ref _installFolder, value); }
    public string ErrorText { get => _errorText; private set => this.RaiseAndSetIfChanged(ref _errorText, value); }

    /// <summary>
    /// Ready with the build's size; NoBuild when the URL holds no build with files; Error when it
    /// cannot be read.
    /// </summary>
    public async Task LoadAsync()
    {
        State = InstallState.Loading;
        try
        {
            using var response = await _httpClient.GetAsync(_versionInfoUrl);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                State = InstallState.NoBuild;
                return;
            }
            response.EnsureSuccessStatusCode();
            VersionInfo = PatchUtils.DeserializeXMLToVersionInfo(await response.Content.ReadAsStringAsync());
            if (VersionInfo?.Files == null || VersionInfo.Files.Count == 0)
            {
                State = InstallState.NoBuild;
                return;
            }
            SizeText = $"{VersionInfo.Files.Sum(f => f.Size) / (1024.0 * 1024.0):0.##} MB";
            State = InstallState.Ready;
        }
        catch (Exception ex)
        {
            ErrorText = ex.Message;
            State = InstallState.Error;
        }
    }
}
