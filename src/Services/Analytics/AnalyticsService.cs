/*
 * Sends launcher telemetry to the backend. AnalyticsService takes an HttpClient, replaces its
 * default headers, and hands the same client to a LauncherSessionManager that receives app start,
 * stop and launcher-close notices. Click-style events are posted as JSON to a track-click endpoint
 * through TrackWithRetry, and download progress is reduced to 25% milestones per app.
 * NewsAnalyticsService is a separate static helper with its own HttpClient. It records news views,
 * toggles likes and reads news statistics, and it reports failure as false or null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Json;

using Newtonsoft.Json;

using GameLauncher.Models;
using GameLauncher.Models.News;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.Session;

namespace GameLauncher.Services.Analytics
{

	public class AnalyticsService : IDisposable
	{
		/// <summary>
		/// The injected client has its default headers cleared in the constructor, so headers the
		/// caller set earlier are lost.
		/// </summary>
		private readonly HttpClient _httpClient;
		private readonly string _baseUrl;
		private readonly long _launcherId;
		private readonly string _clientId;
		private readonly long _LauncherBuildId;
		private readonly bool _trackingEnabled;
		private readonly int _retryAttempts;

		/// <summary>
		/// Maps an app ID to the highest progress milestone already sent. Starting or completing a
		/// download clears the entry.
		/// </summary>
		private readonly Dictionary<long, int> _lastProgressSent = [];
		private readonly LauncherSessionManager _sessionManager;

		/// <summary>
		/// Set by StartAppSessionAsync and cleared by TrackGameSessionEndAsync.
		/// </summary>
		private string _currentAppId;
		private string _currentAppTitle;
		private DateTime _sessionStartTime;
		private bool _disposed;

		public AnalyticsService(HttpClient httpClient)
		{
			_httpClient = httpClient;
			// TrimEnd keeps a single slash before the path when BACKEND_URL ends in one. If
			// BACKEND_URL is null, the result is the bare relative path.
			_baseUrl = LauncherConfig.BACKEND_URL?.TrimEnd('/') + "/Launchers/Analytics/send";
			_launcherId = LauncherConfig.LAUNCHER_ID;
			_clientId = LauncherConfig.CLIENT_ID;
			_LauncherBuildId = LauncherConfig.LAUNCHER_BUILD_ID;

			// Tracking is hard-wired on, so every guard on _trackingEnabled passes.
			_trackingEnabled = true;
			_retryAttempts = 3;
			_httpClient.DefaultRequestHeaders.Clear();
			_httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");
			
			// Add X-API-KEY header if client ID is available
			if (!string.IsNullOrEmpty(_clientId))
			{
				// The client ID goes on every request from this client as X-API-KEY. That includes
				// requests from the session manager, which shares the client.
				_httpClient.DefaultRequestHeaders.Add("X-API-KEY", _clientId);
			}
			_sessionManager = new LauncherSessionManager(
				_httpClient,
				_clientId,
				_baseUrl
			);
			_sessionStartTime = DateTime.UtcNow;

			Console.WriteLine($"[Analytics]: Configured with Backend URL: {_baseUrl}");
			Console.WriteLine($"[Analytics]: Launcher ID: {_launcherId}, Client ID: {(string.IsNullOrEmpty(_clientId) ? "not set" : "set")}");
			Console.WriteLine($"[Analytics]: Launcher Build ID: {_LauncherBuildId}");
			Console.WriteLine($"[Analytics]: Session ID generated: {_sessionManager.SessionId}");
			Console.WriteLine($"[Analytics]: Guest ID: {_sessionManager.GuestId}");
		}

		public async Task StartUserSessionAsync()
		{
			if (!_trackingEnabled) return;

			await Task.CompletedTask;
		}

		public async Task StartAppSessionAsync(string appId, string appTitle)
		{
			if (!_trackingEnabled) return;

			_currentAppId = appId;
			_currentAppTitle = appTitle;

			// Only numeric IDs reach the session manager. "42" is forwarded, while "abc" is stored
			// in the fields only.
			if (long.TryParse(appId, out long appIdLong))
			{
				await _sessionManager.OnGameStarted(appIdLong, appTitle);
			}
		}

		public async Task EndUserSessionAsync()
		{
			// Unlike the other calls, this one is skipped once Dispose has run.
			if (_disposed || !_trackingEnabled) return;

			await _sessionManager.OnLauncherClosing();
		}

		public async Task TrackClickAsync(string elementType, string elementId,
			string elementName, string url = null)
		{
			if (!_trackingEnabled) return;

			// Each attempt rebuilds the payload and posts again. A non-success status code is only
			// logged and does not throw, so only exceptions such as network failures cause a
			// retry.
			await TrackWithRetry(async () =>
			{
				var eventData = new
				{
					launcherId = _launcherId,
					clientId = _clientId,
					launcherBuildId = _LauncherBuildId,
					appId = (long?)null,
					eventType = elementType,
					elementId,
					elementName,
					url,
				};

				var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}/track-click", eventData);

				if (response.IsSuccessStatusCode)
				{
					Console.WriteLine($"[Analytics]: Click tracked - {elementName}");
				}
				else
				{
					Console.WriteLine($"[Analytics]: Error tracking click - {response.StatusCode}");
				}
			});
		}

		public async Task TrackAppClickAsync(long appId, string elementType, string elementId, string elementName, string url = null)
		{
			if (!_trackingEnabled) return;

			await TrackWithRetry(async () =>
			{
				var eventData = new
				{
					launcherId = _launcherId,
					clientId = _clientId,
					launcherBuildId = _LauncherBuildId,
					appId = (long?)appId,
					eventType = elementType,
					elementId,
					elementName,
					url
				};

				var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}/track-click", eventData);

				if (response.IsSuccessStatusCode)
				{
					Console.WriteLine($"[Analytics]: App click tracked - {elementName} (App {appId})");
				}
				else
				{
					Console.WriteLine($"[Analytics]: Error tracking app click - {response.StatusCode}");
				}
			});
		}

		/// <summary>
		/// The wrappers below supply fixed element types and IDs. Install and download-start share
		/// "download" and "download-start" and differ only in the name text.
		/// </summary>
		public async Task TrackAppLaunchAsync(long appId, string gameName)
		{
			await TrackAppClickAsync(appId, "button", "play", $"Launch Game - {gameName}");
		}

		public async Task TrackInstallAsync(long appId, string gameName)
		{
			await TrackAppClickAsync(appId, "download", "download-start", $"Install Game - {gameName}");
		}

		public async Task TrackUninstallAsync(long appId, string gameName)
		{
			await TrackAppClickAsync(appId, "button", "uninstall", $"Uninstall Game - {gameName}");
		}

		public async Task TrackPurchaseAsync(long appId, string productName, decimal amount, string currency)
		{
			// Amount and currency travel only inside the element name text, not as separate
			// fields.
			await TrackAppClickAsync(appId, "purchase", "buy", $"Purchase - {productName} - {amount} {currency}");
		}

		public async Task TrackDownloadStartedAsync(long appId, string gameName, bool isAutomatic = false)
		{
			if (!_trackingEnabled) return;

			// Clearing the milestone lets a restarted download report 25% again.
			_lastProgressSent.Remove(appId);

			string eventType = isAutomatic ? $"Auto Download Started - {gameName}" : $"Download Started - {gameName}";
			await TrackAppClickAsync(appId, "download", "download-start", eventType);
		}

		public async Task TrackDownloadCompletedAsync(long appId, string gameName)
		{
			if (!_trackingEnabled) return;

			await TrackAppClickAsync(appId, "download", "download-complete", $"Download Completed - {gameName}");
			_lastProgressSent.Remove(appId);
		}

		public async Task TrackDownloadProgressAsync(long appId, string gameName, int filesDownloaded, int totalFiles, double overallProgress)
		{
			if (!_trackingEnabled) return;

			// Send progress events at 25%, 50%, 75% milestones
			int progressPercent = (int)(overallProgress / 25.0) * 25; // Round down to nearest 25%
			if (progressPercent >= 25 && progressPercent <= 100)
			{
				// Only send if this is a new milestone (not sent before)
				if (!_lastProgressSent.ContainsKey(appId) || _lastProgressSent[appId] < progressPercent)
				{
					// The milestone is recorded before the send, so a send that fails every retry
					// is not repeated on the next progress call.
					_lastProgressSent[appId] = progressPercent;
					await TrackAppClickAsync(appId, "download", "download-progress", $"Download Progress - {gameName} - {progressPercent}% ({filesDownloaded}/{totalFiles} files)");
				}
			}
		}

		public async Task TrackGameSessionEndAsync(string appId, string appTitle, DateTime startTime)
		{
			if (!_trackingEnabled) return;

			// startTime is subtracted from UtcNow, so it must be in UTC. A 90-second session is
			// logged as "1.5 min".
			var duration = DateTime.UtcNow - startTime;
			// Goes through TrackClickAsync, so the end event carries a null appId.
			await TrackClickAsync("session", "game-end",
				$"Session ended: {appTitle} - {duration.TotalMinutes:F1} min");

			_currentAppId = null;
			_currentAppTitle = null;
			// The session manager is told the game stopped only after the click event finishes.
			await _sessionManager.OnGameStopped();
		}

		private async Task TrackWithRetry(Func<Task> trackingAction)
		{
			// Attempt 1 fails, then wait 1000 ms. Attempt 2 fails, then wait 2000 ms. Attempt 3
			// fails, then it is logged and dropped. Exceptions never reach the caller.
			for (int attempt = 0; attempt < _retryAttempts; attempt++)
			{
				try
				{
					await trackingAction();
					break;
				}
				catch (Exception ex)
				{
					if (attempt == _retryAttempts - 1)
					{
						Console.WriteLine($"[Analytics]: Failed after {_retryAttempts} attempts - {ex.Message}");
					}
					else
					{
						int delay = 1000 * (attempt + 1);
						Console.WriteLine($"[Analytics]: Attempt {attempt + 1} failed, retrying in {delay}ms - {ex.Message}");
						await Task.Delay(delay);
					}
				}
			}
		}

		public void Dispose()
		{
			// The flag only gates EndUserSessionAsync. The injected HttpClient is not disposed
			// here.
			_disposed = true;
			_sessionManager?.Dispose();
		}
	}
}

namespace GameLauncher.Services.Analytics
{
	/// <summary>
	/// Response structure for news analytics tracking
	/// </summary>
	internal class NewsAnalyticsTrackingResponse
	{
		/// <summary>
		/// Envelope returned by the like endpoint. The new like state sits at Result.Analytics.
		/// </summary>
		[JsonProperty("result")]
		public NewsAnalyticsTrackingResult Result { get; set; }

		[JsonProperty("isSuccess")]
		public bool IsSuccess { get; set; }

		[JsonProperty("statusCode")]
		public int StatusCode { get; set; }
	}

	internal class NewsAnalyticsTrackingResult
	{
		[JsonProperty("success")]
		public bool Success { get; set; }

		[JsonProperty("analytics")]
		public NewsAnalyticsDto Analytics { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; } = string.Empty;
	}

	/// <summary>
	/// Service for handling news analytics tracking (views, likes)
	/// </summary>
	public static class NewsAnalyticsService
	{
		/// <summary>
		/// One static client is shared by all news calls and carries none of AnalyticsService's
		/// headers.
		/// </summary>
		private static readonly HttpClient _httpClient = new HttpClient();

		/// <summary>
		/// Track a view for a news item
		/// </summary>
		public static async Task<bool> TrackViewAsync(long newsId)
		{
			try
			{
				var request = new { NewsId = newsId, GuestId = (string)null };

				var json = JsonConvert.SerializeObject(request);
				var content = new StringContent(json, Encoding.UTF8, "application/json");

				// The path is appended directly, so BACKEND_URL must end with a slash here, unlike
				// the trimmed join in AnalyticsService.
				var url = $"{LauncherConfig.BACKEND_URL}news/analytics/track-view";
				var response = await _httpClient.PostAsync(url, content);

				if (response.IsSuccessStatusCode)
				{
					Console.WriteLine($"[Analytics] View tracked successfully for news {newsId}");
					return true;
				}
				else
				{
					Console.WriteLine($"[Analytics] Failed to track view for news {newsId}: {response.StatusCode}");
					return false;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine($"[Analytics] Error tracking view for news {newsId}: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Toggle like for a news item
		/// </summary>
		public static async Task<bool?> ToggleLikeAsync(long newsId, string guestId = null, string userId = null, string authToken = null)
		{
			try
			{
				Console.WriteLine($"[NewsAnalyticsService] DEBUG: ToggleLikeAsync called with NewsId={newsId}, GuestId='{guestId}', UserId='{userId}'");

				var request = new { NewsId = newsId, UserId = userId, GuestId = guestId };

				var json = JsonConvert.SerializeObject(request);
				Console.WriteLine($"[NewsAnalyticsService] DEBUG: Request JSON: {json}");

				var content = new StringContent(json, Encoding.UTF8, "application/json");

				var url = $"{LauncherConfig.BACKEND_URL}news/analytics/track-like";
				var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
				{
					Content = content
				};

				// Add authorization header only if user is authenticated
				if (!string.IsNullOrEmpty(authToken))
				{
					// The token is set on this request message only, leaving the shared client's
					// default headers untouched.
					requestMessage.Headers.Add("Authorization", $"Bearer {authToken}");
				}

				var response = await _httpClient.SendAsync(requestMessage);

				if (response.IsSuccessStatusCode)
				{
					var responseData = await response.Content.ReadAsStringAsync();
					var trackingResponse = JsonConvert.DeserializeObject<NewsAnalyticsTrackingResponse>(responseData);

					Console.WriteLine($"[Analytics] Like toggled successfully for news {newsId}");
					// Returns the new like state. A success whose body lacks the nested fields
					// yields false, while null means the request failed or threw.
					return trackingResponse?.Result?.Analytics?.HasLiked ?? false;
				}
				else
				{
					Console.WriteLine($"[Analytics] Failed to toggle like for news {newsId}: {response.StatusCode}");
					return null;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine($"[Analytics] Error toggling like for news {newsId}: {ex.Message}");
				return null;
			}
		}

		/// <summary>
		/// Get analytics data for a news item
		/// </summary>
		public static async Task<NewsAnalyticsDto> GetAnalyticsAsync(long newsId)
		{
			try
			{
				var url = $"{LauncherConfig.BACKEND_URL}news/analytics/{newsId}/analytics";
				var response = await _httpClient.GetAsync(url);

				if (response.IsSuccessStatusCode)
				{
					var json = await response.Content.ReadAsStringAsync();
					// Only the inner Result is returned. Failures and exceptions give null.
					var result = JsonConvert.DeserializeObject<NewsAnalyticsResponse>(json);

					Console.WriteLine($"[Analytics] Retrieved analytics for news {newsId}");
					return result?.Result;
				}
				else
				{
					Console.WriteLine($"[Analytics] Failed to get analytics for news {newsId}: {response.StatusCode}");
					return null;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine($"[Analytics] Error getting analytics for news {newsId}: {ex.Message}");
				return null;
			}
		}
	}

	internal class NewsAnalyticsResponse
	{
		[JsonProperty("result")]
		public NewsAnalyticsDto Result { get; set; }
	}
}
