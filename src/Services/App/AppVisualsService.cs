/*
 * Applies an app's appearance settings to the main window. ApplyGameVisualsAsync first sets the
 * theme and background through ThemeManager, then builds a radial accent gradient and fades the
 * blur layers, and finally raises VisualsUpdated. LoadGameLogoAsync waits for the left panel,
 * sizes the logo from a clamped height, and loads it from the logo URL, the icon URL or a bundled
 * example. If the first load returns null, it tries the bundled example. Control changes run on
 * the UI thread through Dispatcher.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.Window;

namespace GameLauncher.Services.App
{
	/// <summary>
	/// Универсальный сервис визуальных настроек для любых приложений
	/// Управляет темами, цветами, градиентами и логотипами
	/// </summary>
	public class AppVisualsService : IAppVisualsService
	{
		private readonly MainWindow _mainWindow;

		public event System.EventHandler<AppInfo> VisualsUpdated;

		public AppVisualsService(MainWindow mainWindow)
		{
			// A window is required because every visual change targets its controls.
			_mainWindow = mainWindow ?? throw new System.ArgumentNullException(nameof(mainWindow));
		}

		/// <summary>
		/// Применяет все визуальные элементы приложения: темы, фоны и цвета
		/// </summary>
		public async Task ApplyGameVisualsAsync(AppInfo appInfo)
		{
			if (appInfo?.App.AppearanceSettings == null)
				return;

			// Theme goes before accent. The event fires after both are awaited, but the accent's
			// UI work is only posted and may not have run yet.
			await ApplyThemeAndBackgroundAsync(appInfo);
			await ApplyAccentColorsAndGradientAsync(appInfo);

			VisualsUpdated?.Invoke(this, appInfo);
		}

		/// <summary>
		/// Загружает и отображает логотип приложения
		/// </summary>
		public async Task LoadGameLogoAsync(AppInfo appInfo)
		{
			if (appInfo == null)
				return;
				
			// Retry mechanism: wait for LeftPanelContainer to become available
			int attempts = 0;
			// Polls every 100 ms, up to 20 times, for about 2 seconds in total.
			const int maxAttempts = 20; // Wait up to 2 seconds (20 * 100ms)
			
			while (_mainWindow.LeftPanelContainer == null && attempts < maxAttempts)
			{
				await Task.Delay(100);
				attempts++;
			}
			
			if (_mainWindow.LeftPanelContainer == null)
			{
				GameLauncher.App.LogErrorToFile($"GameVisualsService.LoadGameLogoAsync(): LeftPanelContainer is null");
				return;
			}
			
			Image logoImage = _mainWindow.LeftPanelContainer.LogoImage;
			if (logoImage == null)
			{
				GameLauncher.App.LogErrorToFile($"GameVisualsService.LoadGameLogoAsync(): Logo control not found");
				return;
			}
				
			// The old image is disposed and hidden first, so the previous logo does not show while
			// the new one loads.
			Models.Utility.DisposeOldImageSource(logoImage);
			logoImage.Opacity = 0;

			// Get the correct height from settings
			int validHeight = GetValidLogoHeight(appInfo);

			// Apply the height immediately before loading the image
			logoImage.Height = validHeight;

			Bitmap loadedImage = await Models.Utility.LoadImageAsync(GetLogoImageUrl(appInfo));
			await Dispatcher.UIThread.InvokeAsync(() =>
			{
				if (loadedImage != null)
				{
					logoImage.Source = loadedImage;
					logoImage.Opacity = 1;
				}
			});

			// If the bundled example also fails to load, the logo stays at opacity 0.
			if (loadedImage == null)
			{
				loadedImage = await Models.Utility.LoadImageAsync("/Assets/Images/Examples/example_logo_game_launcher.png");

				await Dispatcher.UIThread.InvokeAsync(() =>
				{
					if (loadedImage != null)
					{
						logoImage.Source = loadedImage;
						logoImage.Opacity = 1;
					}
				});
			}

			await Task.CompletedTask;
		}

		/// <summary>
		/// Применяет цвета акцента и градиент с учетом настроек блюра
		/// </summary>
		public async Task ApplyAccentColorsAndGradientAsync(AppInfo appInfo)
		{
			if (appInfo?.App.AppearanceSettings == null)
				return;

			Color accentColor = ExtractAccentColor(appInfo);
			double opacity = appInfo.App.AppearanceSettings.AccentColorOpacity;

			// Three stops fade the accent out: fully opaque, then 5% alpha (0.05 × 255 = 12.75,
			// stored as 12), then fully transparent.
			Color mainGradientColor = Color.FromArgb(255, accentColor.R, accentColor.G, accentColor.B);
			Color secondGradientColor = Color.FromArgb((byte)(0.05 * 255), accentColor.R, accentColor.G, accentColor.B);
			Color thirdGradientColor = Color.FromArgb((byte)(0.00 * 255), accentColor.R, accentColor.G, accentColor.B);

			RadialGradientBrush gradientBrush = CreateGradientBrush(mainGradientColor, secondGradientColor, thirdGradientColor);

			await Task.Delay(50);

			// Posted without awaiting, so the method returns before the fill and fades are
			// applied.
			Dispatcher.UIThread.Post(() =>
			{
				// Set the background gradient
				_mainWindow.Background_Blur.Fill = gradientBrush;

				// Apply blur setting from appInfo.App.AppearanceSettings
				if (appInfo.App.AppearanceSettings.AccentBlurEnabled)
				{
					// Blur is given AccentColorOpacity as its target, while Background_Blur is
					// given 1.0.
					Models.Utility.FadeIn(_mainWindow.Blur, 0.5, opacity);
					Models.Utility.FadeIn(_mainWindow.Background_Blur, 0.5, 1.0);
				}
				else
				{
					Models.Utility.FadeOut(_mainWindow.Blur, 0.5, 0.0);
					Models.Utility.FadeOut(_mainWindow.Background_Blur, 0.15, 0.0);
				}
			});

		}

		// ==================== ПРИВАТНЫЕ МЕТОДЫ ====================

		/// <summary>
		/// Применяет тему и фон приложения
		/// </summary>
		private async Task ApplyThemeAndBackgroundAsync(AppInfo appInfo)
		{
			var settings = appInfo.App.AppearanceSettings;

			await ThemeManager.ApplyAppBackgroundAsync(
				settings.BackgroundUrl,
				settings.UseCustomBackground,
				settings.ThemeColor,
				settings.AccentColor,
				settings.AccentBlurEnabled,
				settings.ProgressBarPrimaryColor,
				settings.ProgressBarSecondaryColor,
				settings.AccentColorOpacity
			);
			
			// Apply component variants on UI thread after theme is applied
			Dispatcher.UIThread.Post(() => {
				// Component variants are applied after the background call has completed.
				ThemeManager.ApplyAppComponentVariants(settings);
			});
		}

		/// <summary>
		/// Получает корректную высоту логотипа
		/// </summary>
		private static int GetValidLogoHeight(AppInfo appInfo)
		{
			int logoHeight = appInfo.App.AppearanceSettings.LogoHeight;
			// Clamps the height to 60–300: 40 becomes 60, 500 becomes 300, and 120 is unchanged.
			if (logoHeight < 60) logoHeight = 60;
			if (logoHeight > 300) logoHeight = 300;
			return logoHeight;
		}

		/// <summary>
		/// Получает URL изображения логотипа
		/// </summary>
		private static string GetLogoImageUrl(AppInfo appInfo)
		{
			var settings = appInfo.App.AppearanceSettings;
			// Falls back from the logo URL to the icon URL to the bundled example.
			return !string.IsNullOrEmpty(settings.LogoUrl) ? settings.LogoUrl :
				   !string.IsNullOrEmpty(settings.IconUrl) ? settings.IconUrl :
				   "/Assets/Images/Examples/example_logo_game_launcher.png";
		}


		private void OnLogoLoadComplete(bool success)
		{
			// Логотип загружен
		}

		/// <summary>
		/// Извлекает цвет акцента из настроек приложения
		/// </summary>
		private static Color ExtractAccentColor(AppInfo appInfo)
		{
			Color baseColor;

			if (string.IsNullOrEmpty(appInfo.App.AppearanceSettings.AccentColor))
			{
				baseColor = Color.Parse("#4A5568");
			}
			else
			{
				// Color.Parse throws on a string it cannot parse, and nothing here catches it.
				Color parsedColor = Color.Parse(appInfo.App.AppearanceSettings.AccentColor);
				baseColor = Color.FromRgb(parsedColor.R, parsedColor.G, parsedColor.B);
			}

			// Any alpha in the setting is discarded, so "#804A5568" renders fully opaque.
			baseColor = Color.FromArgb(255, baseColor.R, baseColor.G, baseColor.B);
			return baseColor;
		}

		/// <summary>
		/// Создает радиальный градиент для фона
		/// </summary>
		private static RadialGradientBrush CreateGradientBrush(Color mainColor, Color secondColor, Color thirdColor)
		{
			// A mirrored panel moves the gradient's origin and center to the right edge (x 0.875
			// and 1.0 instead of 0.125 and 0.0).
			bool shouldMirror = ThemeManager.IsMirroredPanel;

			var radialGradient = new RadialGradientBrush
			{
				GradientOrigin = shouldMirror
					? new RelativePoint(0.875, 0.05, RelativeUnit.Relative)
					: new RelativePoint(0.125, 0.05, RelativeUnit.Relative),
				Center = shouldMirror
					? new RelativePoint(1.0, 1.0, RelativeUnit.Relative)
					: new RelativePoint(0.0, 1.0, RelativeUnit.Relative),
				RadiusX = new RelativeScalar(0.7, RelativeUnit.Relative),
				RadiusY = new RelativeScalar(0.8, RelativeUnit.Relative)
			};

			// Black and the main color both sit at offset 0. The gradient then fades toward
			// transparency at 0.4 and 1.0.
			radialGradient.GradientStops.Add(new GradientStop(Avalonia.Media.Colors.Black, 0));
			radialGradient.GradientStops.Add(new GradientStop(mainColor, 0));
			radialGradient.GradientStops.Add(new GradientStop(secondColor, 0.4));
			radialGradient.GradientStops.Add(new GradientStop(thirdColor, 1.0));

			return radialGradient;
		}

	}
}
