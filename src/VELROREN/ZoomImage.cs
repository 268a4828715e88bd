/*
 * Lets an image be enlarged by pinching and, only while enlarged, moved by panning. Both handlers
 * share Scale, the translation and the stored offsets. A pinch sets the anchor when it starts, and
 * it resets the translation if it ends at scale 1. Pans keep the translation inside the enlarged
 * area and store where they stop, so the next gesture continues from there.
 */
using System;
using Xamarin.Forms;

namespace PinchGesture
{
	/// <summary>
	/// Image that zooms with two fingers (pinch) and can be moved with one finger (pan) while zoomed.
	/// </summary>
	public class ZoomImage : Image
	{
		private double _dStartScale = 1;
		private double _dXOffset = 0;
		private double _dYOffset = 0;

		public ZoomImage()
		{
			var pinch = new PinchGestureRecognizer();
			pinch.PinchUpdated += OnPinchUpdated;
			GestureRecognizers.Add(pinch);

			var pan = new PanGestureRecognizer();
			pan.PanUpdated += OnPanUpdated;
			GestureRecognizers.Add(pan);
		}

		private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
			switch (e.Status)
			{
				case GestureStatus.Started:
					_dStartScale = Scale;
					AnchorX = e.ScaleOrigin.X;
					AnchorY = e.ScaleOrigin.Y;
					break;
				case GestureStatus.Running:
					// Never smaller than the original size
					Scale = Math.Max(1, Scale + (e.Scale - 1) * _dStartScale);
					break;
				case GestureStatus.Completed:
					if (Scale == 1)
					{
						TranslationX = TranslationY = 0;
					}
					_dXOffset = TranslationX;
					_dYOffset = TranslationY;
					break;
			}
		}

		private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			if (Scale <= 1) return;

			switch (e.StatusType)
			{
				case GestureStatus.Running:
					// Stay within the enlarged image
					double dMaxX = Width * (Scale - 1) / 2;
					double dMaxY = Height * (Scale - 1) / 2;
					TranslationX = Math.Max(-dMaxX, Math.Min(dMaxX, _dXOffset + e.TotalX));
					TranslationY = Math.Max(-dMaxY, Math.Min(dMaxY, _dYOffset + e.TotalY));
					break;
				case GestureStatus.Completed:
					_dXOffset = TranslationX;
					_dYOffset = TranslationY;
					break;
			}
		}
	}
}
