/*
 * Platform hook returning a screen capture as bytes, optionally with black and white inverted.
 */
using System.Threading.Tasks;

namespace VELROREN
{
	public interface IScreenshotManager
	{
		Task<byte[]> CaptureAsync(bool bInvertBlackAndWhite = false, int iInvertFromY = 0);
	}
}
