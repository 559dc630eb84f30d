/*
 * Stores news content keyed by game id, environment id and language; loading may return null, and
 * clearing works per key or for all.
 */
using System.Threading.Tasks;
using GameLauncher.Models.News;

namespace GameLauncher.Services.News;

public interface INewsCacheService
{
    Task<NewsContent?> LoadCachedNewsAsync(long gameId, long environmentId, string language);
    Task SaveCacheAsync(NewsContent newsContent, long gameId, long environmentId, string language);
    void ClearNewsCache(long gameId, long environmentId, string language);
    void ClearAllNews();
}
