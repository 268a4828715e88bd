// Stand-in for Xamarin.Essentials (Platform, Permissions, DeviceInfo, FilePicker, MediaPicker, FileSystem,
// Screenshot, Connectivity, Flashlight, Preferences) on the stand-in device: only the members the app calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Stubs;

namespace Xamarin.Essentials
{
	public static class Platform
	{
		/// <summary>
		/// Empty in this stub, while Xamarin.Essentials keeps the activity here for later calls
		/// that need it, such as pickers and permission requests.
		/// </summary>
		public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }

		/// <summary>
		/// Empty in this stub; in Xamarin.Essentials this passes the user's answer on to a waiting
		/// permission request, which here never waits because every status is Granted at once.
		/// </summary>
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
	}

	public enum PermissionStatus { Denied, Granted }

	/// <summary>The device grants every permission asked for.</summary>
	public static class Permissions
	{
		public abstract class BasePermission { }
		public class StorageRead : BasePermission { }
		public class StorageWrite : BasePermission { }
		public class LocationWhenInUse : BasePermission { }

		public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
			=> Task.FromResult(PermissionStatus.Granted);

		public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
			=> Task.FromResult(PermissionStatus.Granted);

		public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() => false;
	}

	public readonly struct DevicePlatform : IEquatable<DevicePlatform>
	{
		readonly string sName;
		DevicePlatform(string s) { sName = s; }

		public static DevicePlatform Android { get; } = new DevicePlatform("Android");
		public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

		public bool Equals(DevicePlatform other) => sName == other.sName;
		public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
		public override int GetHashCode() => sName == null ? 0 : sName.GetHashCode();
		public override string ToString() => sName;
		public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
		public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
	}

	public static class DeviceInfo
	{
		public static DevicePlatform Platform => DevicePlatform.Android;
	}

	/// <summary>A file the user picked: a path on this machine.</summary>
	public class FileResult
	{
		public FileResult(string fullPath) { FullPath = fullPath; }

		public string FullPath { get; }
		public string FileName => Path.GetFileName(FullPath);

		public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));

		internal static async Task<FileResult> Ask(string sKind, string sPrompt)
		{
			string sPath = await StandInDevice.Request(sKind, sPrompt);
			return sPath == null ? null : new FileResult(sPath);
		}
	}

	public class PickOptions { public string PickerTitle { get; set; } }

	public static class FilePicker
	{
		public static Task<FileResult> PickAsync(PickOptions options = null) => FileResult.Ask("file", options?.PickerTitle ?? "pick a file");
	}

	public static class MediaPicker
	{
		public static Task<FileResult> CapturePhotoAsync() => FileResult.Ask("photo", "camera");
		public static Task<FileResult> PickPhotoAsync() => FileResult.Ask("photo", "album");
	}

	public static class FileSystem
	{
		public static string CacheDirectory => StandInDevice.PathOf("cache");
	}

	/// <summary>The stand-in screen has no pixels: a capture is a blank white PNG of the screen's size.</summary>
	public class ScreenshotResult
	{
		public Task<Stream> OpenReadAsync()
		{
			using (SKBitmap oBitmap = new SKBitmap(StandInScreen.WidthPixels, StandInScreen.HeightPixels))
			{
				oBitmap.Erase(SKColors.White);
				using (SKData oData = oBitmap.Encode(SKEncodedImageFormat.Png, 100))
					return Task.FromResult<Stream>(new MemoryStream(oData.ToArray()));
			}
		}
	}

	public static class Screenshot
	{
		public static Task<ScreenshotResult> CaptureAsync() => Task.FromResult(new ScreenshotResult());
	}

	public enum NetworkAccess { None, Internet }

	/// <summary>This machine has no internet.</summary>
	public static class Connectivity
	{
		public static NetworkAccess NetworkAccess => NetworkAccess.None;
	}

	public static class Flashlight
	{
		/// <summary>
		/// Xamarin.Essentials switches the camera's torch; here both calls only add an event line
		/// and finish at once.
		/// </summary>
		public static Task TurnOnAsync() { StandInDevice.Show("flashlight: on"); return Task.CompletedTask; }
		public static Task TurnOffAsync() { StandInDevice.Show("flashlight: off"); return Task.CompletedTask; }
	}

	/// <summary>Kept as key=value lines in a file in the device folder.</summary>
	public static class Preferences
	{
		static string sFile => Path.Combine(StandInDevice.PathOf(""), "essentials-preferences.txt");

		static Dictionary<string, string> Load()
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			if (File.Exists(sFile))
				foreach (string s in File.ReadAllLines(sFile))
				{
					int i = s.IndexOf('=');
					if (i > 0) d[s.Substring(0, i)] = s.Substring(i + 1);
				}
			return d;
		}

		public static int Get(string key, int defaultValue)
			=> Load().TryGetValue(key, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

		public static void Set(string key, int value)
		{
			Dictionary<string, string> d = Load();
			d[key] = value.ToString(CultureInfo.InvariantCulture);
			File.WriteAllLines(sFile, d.Select(p => p.Key + "=" + p.Value));
		}
	}
}
