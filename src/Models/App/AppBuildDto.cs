/*
 * Holds a build's id, its app's id and an optional custom version.
 */
namespace GameLauncher.Models.App;

public class AppBuildDto
{
    public long Id { get; set; }
    
    public long AppId { get; set; }
    
    public string? CustomVersion { get; set; }
}
