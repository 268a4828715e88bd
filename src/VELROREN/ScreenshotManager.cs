/*
 * Captures the current screen, decodes it into an Android bitmap, and can swap pure black and
 * white pixels below a chosen row in a mutable copy. It then returns that copy as PNG bytes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Xamarin.Essentials;

namespace VELROREN
{
	public class ScreenshotManager : IScreenshotManager
	{
		public async Task<byte[]> CaptureAsync(bool bInvertBlackAndWhite = false,
		                                       int iInvertFromY = 0)
		{
			ScreenshotResult oScreenShot;
			Stream           streamRead;

			oScreenShot = await Screenshot.CaptureAsync();
			streamRead = await oScreenShot.OpenReadAsync();

			byte[] pngBytes;
			Bitmap bitmap = BitmapFactory.DecodeStream(streamRead);
			Bitmap bOutput = bitmap.Copy(bitmap.GetConfig(), true);

			if (bInvertBlackAndWhite)
			{
				int[] iPixels;

				iPixels = new int[bitmap.Height * bitmap.Width];

				// Only rows from iInvertFromY to the bottom are read, into the start of the array.
				// For example, height 800 and iInvertFromY 100 fill 700 rows.
				bitmap.GetPixels(iPixels, 0, bitmap.Width, 0, iInvertFromY, bitmap.Width, bitmap.Height - iInvertFromY);

				for (int i = 0; i < iPixels.Length; i++)
				{
					// Only exact black and white values swap; greys and other colours stay
					// unchanged.
					if (iPixels[i] == (int)Android.Graphics.Color.Black)
					{
						iPixels[i] = (int)Android.Graphics.Color.White;
					}
					else if (iPixels[i] == (int)Android.Graphics.Color.White)
					{
						iPixels[i] = (int)Android.Graphics.Color.Black;
					}
				}

				bOutput.SetPixels(iPixels, 0, bOutput.Width, 0, iInvertFromY, bOutput.Width, bOutput.Height - iInvertFromY);
			}


			using (var stream = new MemoryStream())
			{
				// PNG is lossless, so the quality argument 0 does not lower image quality.
				bOutput.Compress(Bitmap.CompressFormat.Png, 0, stream);
				pngBytes = stream.ToArray();
			}

			try
			{
				// Dispose all unmanaged resources.
				bOutput.Dispose();
				bitmap.Dispose();
				streamRead.Dispose();
			}
			catch { }

			return pngBytes;
		}
	}
}
