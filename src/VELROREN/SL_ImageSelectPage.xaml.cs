/*
 * A modal page that lets the user take a photo, pick one from the album, remove the current image
 * or cancel, and hands the outcome back through SelectedImagePath. The caller can await
 * PageClosedTask, which completes when the page goes away. The open arguments carry the current
 * image path and optional size limits. The _bPickerStarted flag carries over the disappear and
 * appear events that a system picker causes, so the page neither completes its task nor sets
 * itself up again while the picker is shown. Album photos larger than the limits are scaled down,
 * stored as JPEG and added to the cache; camera photos are stored at full size.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VELROREN {

	public partial class ImageSelectPage : ContentPage {

		#region Member variables

		/// <summary>
		/// Set just before a picker opens and read by OnAppearing and OnDisappearing to tell a
		/// picker round trip from a real open or close.
		/// </summary>
		bool _bPickerStarted;
		private string _sOpenArgs = "";
		private bool _bIsLandscape;

		/// <summary>
		/// These 640 defaults stay in force unless the open arguments give limits.
		/// </summary>
		private int _iMaxImageWidth = 640;
		private int _iMaxImageHeight = 640;

		public Task PageClosedTask {
			get { return tcs.Task; }
		}
		/// <summary>
		/// Completed once, in OnDisappearing, when the page closes while no picker is running.
		/// </summary>
		TaskCompletionSource<bool> tcs { get; set; }

		/// <summary>
		/// Holds the new file path, or the marker "&lt;Delete&gt;" after Remove; Cancel leaves it
		/// unchanged.
		/// </summary>
		public string SelectedImagePath = "";
		#endregion

		#region Constructors

		public ImageSelectPage(string sOpenArgs) {
			try {
				_sOpenArgs = sOpenArgs;
				tcs = new TaskCompletionSource<bool>();
				InitializeComponent();
			} catch (Exception Ex) {
				AppGlobal.ErrorHandler(Ex, "", true, true);
			}
		}
		#endregion

		#region Events

		protected override void OnAppearing() {

			base.OnAppearing();

			// Coming back from a picker: the controls are already set up, so only the flag is
			// cleared.
			if (_bPickerStarted) {
				_bPickerStarted = false;
				return;
			}
			try {
				string[] arrayArgs = null;
				string sPath = null;
				if (_sOpenArgs != null) {

					try {
						// For example, "img.png;800" gives path img.png with an 800x800 limit, and
						// "img.png;800;600" gives 800x600. TryParse writes 0 into the field when
						// the text is not a number.
						arrayArgs = _sOpenArgs.Split(';');

						sPath = arrayArgs[0];
						if (arrayArgs.Length > 1) {
							int.TryParse(arrayArgs[1], out _iMaxImageWidth);
							if (arrayArgs.Length > 2) {
								int.TryParse(arrayArgs[2], out _iMaxImageHeight);
							} else {
								_iMaxImageHeight = _iMaxImageWidth;
							}
						}
					} catch {
						sPath = _sOpenArgs;
					}
					pnlTitle.BackgroundColor = new Color(0, 0, 0, 0.5);

					lblTitle.Text = mdlFunctions.Literal("Set picture", "SYS_abbLoadImage.Label");

					abbTakePicture.Text = mdlFunctions.Literal("Foto aufnehmen", "SYS_lblTakePicture.Text");
					abbSelectFromAlbum.Text = mdlFunctions.Literal("Aus Alben wählen", "SYS_lblSelectFromAlbum.Text");
					abbRemove.Text = mdlFunctions.Literal("Entfernen", "SYS_lblRemove.Text");

					// A default image has nothing to remove, so the Remove button is hidden for
					// it.
					if (sPath == VELROREN.Data.MainDataSource.DefaultImagePath || sPath == VELROREN.Data.MainDataSource.DefaultGroupImagePath) {
						abbRemove.IsVisible = false;
					} else {
						abbRemove.IsVisible = true;
					}

					abbTakePicture.IsVisible = true;

					imgImage.Source = sPath;
				}

			} catch (Exception Ex) {
				AppGlobal.ErrorHandler(Ex, "", true, true);
			}

		}

		protected override void OnSizeAllocated(double width, double height) {

			base.OnSizeAllocated(width, height);

			// Called on every size allocation; SetUI moves the panel only when the orientation
			// flips.
			SetUI();
		}

		protected override void OnDisappearing() {
			try {
				base.OnDisappearing();

				// A picker also makes the page disappear, and completing the task then would
				// report the page as closed too early. The empty catch swallows the exception that
				// SetResult throws when the task is already complete.
				if (!_bPickerStarted) {
					tcs.SetResult(true);
				}
			} catch {
			}
		}
		async void OnTakePictureButtonClick(object sender, EventArgs e) {

			try {

				// A 24-hour clock to the millisecond, so a later photo does not take an earlier
				// one's name and overwrite it.
				string sFilename = "Photo-" + DateTime.Now.ToString("yyyyMMdd-HHmmssfff") + ".jpg";

				// Set before the await, because the camera takes the screen during the call.
				_bPickerStarted = true;
				FileResult photo = await MediaPicker.CapturePhotoAsync();

				// A cancelled capture returns with the page still open.
				if (photo == null) return;

				// save the file into local storage
				await LoadPhotoAsync(photo);

				// Unlike the album path, a camera photo is saved without scaling.
				string newFilePath = Path.Combine(AppGlobal.localFolderPath, sFilename);

				// The stream is read to its end when saved, so it is rewound for the copy into the
				// cache; the empty catch lets a failed cache add still keep the local file.
				using (var stream = await photo.OpenReadAsync()) {

					// save the file into local storage
					AppGlobal.SaveStreamToFile(stream, newFilePath, FileMode.Create);

					try {
						using (var memoryStream = new MemoryStream()) {

							stream.Position = 0;
							stream.CopyTo(memoryStream);

							// Add file to cache
							await App.ViewModel.AddFileAsync(sFilename, memoryStream.ToArray());
							photo = null;
						}
					} catch {
					}
				}

				SelectedImagePath = newFilePath;

				// Cleared before popping, so that OnDisappearing completes PageClosedTask.
				_bPickerStarted = false;
				await Navigation.PopModalAsync();

			} catch (Exception Ex) {
				AppGlobal.ErrorHandler(Ex, "", true, true);
			}
		}

		async void OnSelectFromAlbumButtonClick(object sender, EventArgs e) {

			try {
				_bPickerStarted = true;
				FileResult photo = await MediaPicker.PickPhotoAsync();

				if (photo == null) {

					return;
				}

				string sFilename = "Photo-" + DateTime.Now.ToString("yyyyMMdd-HHmmssfff") + ".jpg";
				string sNewFile = Path.Combine(AppGlobal.localFolderPath, sFilename);

				// Reduce image
				Android.Graphics.Bitmap originalBitmap = Android.Graphics.BitmapFactory.DecodeFile(photo.FullPath);

				// Only images above a limit are decoded and rescaled; smaller ones are copied as
				// they are.
				if (originalBitmap.Width > _iMaxImageWidth || originalBitmap.Height > _iMaxImageHeight) {

					int iNewWidth = _iMaxImageWidth;
					int iNewHeight = _iMaxImageHeight;
					string sOrientation = "";

					// The aspect ratio is kept within both limits. Example with a 640 limit:
					// 4000x3000 becomes 640x480, and 3000x4000 becomes 480x640.
					if (originalBitmap.Width > originalBitmap.Height) {
						iNewHeight = iNewWidth * originalBitmap.Height / originalBitmap.Width;
						// A second clamp for limits that are not square. With limits 800x300 and a
						// 1000x500 image, the height comes to 400, which is over 300, so it
						// becomes 300 and the width 600.
						if (iNewHeight > _iMaxImageHeight) {
							iNewHeight = _iMaxImageHeight;
							iNewWidth = iNewHeight * originalBitmap.Width / originalBitmap.Height;
						}
						// The EXIF orientation is read only in this branch, where the image is
						// wider than tall. EXIF value 6 calls for a 90-degree clockwise turn,
						// which PreRotate(90) applies below.
						sOrientation = new Android.Media.ExifInterface(photo.FullPath).GetAttribute(Android.Media.ExifInterface.TagOrientation);
					} else {
						iNewWidth = iNewHeight * originalBitmap.Width / originalBitmap.Height;
						if (iNewWidth > _iMaxImageWidth) {
							iNewWidth = _iMaxImageWidth;
							iNewHeight = iNewWidth * originalBitmap.Height / originalBitmap.Width;
						}
					}

					//resize the bitmap
					Android.Graphics.Bitmap resizedBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(originalBitmap, iNewWidth, iNewHeight, true);

					if (sOrientation == "6") {
						//create a matrix to rotate the image
						Android.Graphics.Matrix rotateMatrix = new Android.Graphics.Matrix();
						rotateMatrix.PreRotate(90);

						//use the resized bitmap to create the rotated bitmap
						resizedBitmap = Android.Graphics.Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, rotateMatrix, false);

						rotateMatrix.Dispose();
						rotateMatrix = null;
					}
					// Frees the decoded original's pixels once the scaled copy exists.
					originalBitmap.Recycle();

					using (Stream stream = new MemoryStream()) {

						resizedBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 92, stream);
						// Rewound so that SaveStreamToFile reads the JPEG from its start; ToArray
						// ignores the position.
						stream.Position = 0;

						try {
							// A failure to add to the cache is ignored, and the file is still
							// saved below.
							await App.ViewModel.AddFileAsync(sFilename, ((MemoryStream)stream).ToArray());

						} catch {

						}

						// save the file into local storage
						AppGlobal.SaveStreamToFile(stream, sNewFile, FileMode.Create);
					}

					resizedBitmap.Recycle();

				} else {
					originalBitmap.Recycle();
					using (var stream = await photo.OpenReadAsync()) {
						// save the file into local storage
						AppGlobal.SaveStreamToFile(stream, sNewFile, FileMode.Create);
						try {
							using (var memoryStream = new MemoryStream()) {

								stream.Position = 0;
								stream.CopyTo(memoryStream);

								// Add file to cache
								await App.ViewModel.AddFileAsync(sFilename, memoryStream.ToArray());
								photo = null;
							}
						} catch {
						}
					}
				}

				SelectedImagePath = sNewFile;
				_bPickerStarted = false;
				photo = null;
				await Navigation.PopModalAsync();

			} catch (Exception Ex) {
				AppGlobal.ErrorHandler(Ex, "", true, true);
			}
		}

		async void OnRemoveButtonClick(object sender, EventArgs e) {

			try {
				// The marker tells the caller to remove the image, not to load a file.
				SelectedImagePath = "<Delete>";
				await Navigation.PopModalAsync();
			} catch (Exception Ex) {
				AppGlobal.ErrorHandler(Ex, "", true, true);
			}
		}

		async void imgCancelTapped(object sender, EventArgs args) {
			try {
				// Cancelling leaves SelectedImagePath unchanged, so the caller sees no new
				// selection.
				await Navigation.PopModalAsync();
			} catch (Exception Ex) {
				AppGlobal.ErrorHandler(Ex, "", true, true);
			}
		}

		#endregion

		#region Functions

		void SetUI() {
			try {
				// In portrait the select panel sits in row 1 under the image, and in landscape in
				// column 1 beside it. The flag starts false, so the first landscape allocation
				// moves the panel.
				if (Width < Height) {
					if (_bIsLandscape) {
						_bIsLandscape = false;
						Grid.SetRow(pnlSelect, 1);
						Grid.SetColumn(pnlSelect, 0);
					}
				} else {
					if (!_bIsLandscape) {
						_bIsLandscape = true;
						Grid.SetRow(pnlSelect, 0);
						Grid.SetColumn(pnlSelect, 1);
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// Copies the photo into the cache directory under its own file name. It returns the new
		/// path, or "" when photo is null or the copy throws.
		/// </summary>
		async Task<string> LoadPhotoAsync(FileResult photo) {

			if (photo == null) {
				return "";
			}
			// canceled
			try {

				// save the file into local storage
				string newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
				using (var stream = await photo.OpenReadAsync()) {
					using (var newStream = File.OpenWrite(newFile)) {
						await stream.CopyToAsync(newStream);
					}
				}
				return newFile;
			} catch {
				return "";
			}
		}

		#endregion
	}
}
