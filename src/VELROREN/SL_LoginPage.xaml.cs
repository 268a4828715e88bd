/*
 * Shows a modal page that checks the stored database password and can replace or clear it,
 * reporting the outcome through public flags and a task that completes when the page goes away.
 * The caller sets the Show flags before the page appears, and OnAppearing reveals the matching
 * entry fields. btnOK_Click checks the typed password and applies any change. Each closing path
 * pops the modal, which runs OnDisappearing and completes PageClosedTask, so the caller can await
 * it and then read IsPasswordOK and IsNoPasswordSet.
 */
using VELROREN.Data;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VELROREN
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		/// <summary>
		/// Lets a caller await the page closing after pushing it.
		/// </summary>
		public Task PageClosedTask => tcs.Task;
		public bool IsPasswordOK = false;
		public bool IsPasswordNew = false;
		public bool IsNoPasswordSet = false;
		public bool ShowOptionForNoPassword = false;
		public bool ShowNewPasswordEntry = false;
		public bool ShowOnlyNewPasswordEntry = false;
		/// <summary>
		/// Counts failed checks; reaching three closes the page with IsPasswordOK still false.
		/// </summary>
		int iTrialCounter = 0;
		TaskCompletionSource<bool> tcs { get; set; }

		public LoginPage()
		{
			try
			{
				tcs = new TaskCompletionSource<bool>();
				InitializeComponent();
				Title = "";
				btnCancel.Text = mdlFunctions.Literal("Cancel", "SYS_abbCancel.Label");
				lblPwd.Text = mdlFunctions.Literal("Please enter your Password", "SYS_lblPwd.Text");
				lblPwdNew.Text = mdlFunctions.Literal("New password", "SYS_lblPwdNew.Text");
				lblPwdRepeat.Text = mdlFunctions.Literal("Repeat new password", "SYS_lblPwdRepeat.Text");
				lblNoPwd.Text = mdlFunctions.Literal("No password", "SYS_lblNoPwd.Text");
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			try
			{
				// The current-password field appears only when a password is stored; otherwise OK
				// accepts with no entry.
				if (await MainDataSource.HasDbPwd())
				{
					lblPwd.IsVisible = true;
					txtPwd.IsVisible = true;
				}
				if (ShowNewPasswordEntry == true)
				{
					lblPwdNew.IsVisible = true;
					txtPwdNew.IsVisible = true;
					lblPwdRepeat.IsVisible = true;
					txtPwdRepeat.IsVisible = true;
					if(ShowOptionForNoPassword == true)
					{
						stlNoPwd.IsVisible = true;
					}
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		protected override void OnDisappearing()
		{
			try
			{
				base.OnDisappearing();
				// SetResult throws if the page disappears a second time, and the empty catch
				// absorbs that.
				tcs.SetResult(true);
			}
			catch
			{ }
		}

		async void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				// The stored password is looked up again rather than read from the entry's
				// visibility, which OnAppearing sets only once its own lookup has finished.
				if (await MainDataSource.HasDbPwd())
				{
					IsPasswordOK = await MainDataSource.CheckDbPwd(txtPwd.Text);
				}
				else
				{
					IsPasswordOK = true;
				}
				if (IsPasswordOK == true)
				{
					if(ShowOptionForNoPassword == true && chkNoPwd.IsToggled == true)
					{
						// Stores an empty password only when the caller offered the option and the
						// switch is on.
						await MainDataSource.SetDbPwd("");
						IsNoPasswordSet = true;
					}
					else
					{
						IsNoPasswordSet = false;
						// An empty new-password box keeps the current password, and the page still
						// closes as a success.
						if (ShowNewPasswordEntry == true && !string.IsNullOrEmpty(txtPwdNew.Text))
						{
							if (txtPwdNew.Text == txtPwdRepeat.Text)
							{
								await MainDataSource.SetDbPwd(txtPwdNew.Text);
							}
							else
							{
								await mdlFunctions.MsgBox("New password and repetition do not match.", sResourceKey: "SYS_MsgErrorPasswordRepetitionMismatch");
								// Leaves the page open so the user can retype both fields;
								// IsPasswordOK is already true at this point.
								return;
							}
						}
					}
					await Navigation.PopModalAsync();
				}
				else
				{
					iTrialCounter++;
					await mdlFunctions.MsgBox("Wrong password", sResourceKey: "SYS_MsgErrorWrongPassword");
					// For example, the third wrong entry raises the counter to 3, and the page
					// pops after the message.
					if(iTrialCounter >= 3)
					{
						await Navigation.PopModalAsync();
					}
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		async void btnCancel_Click(object sender, EventArgs e)
		{
			try
			{
				// Closes without touching the flags, so they keep whatever values they already
				// had.
				await Navigation.PopModalAsync();
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		private void chkNoPwd_Toggled(object sender, ToggledEventArgs e)
		{
			try
			{
				// While the switch is on, btnOK_Click ignores the new-password fields, so they are
				// disabled to match.
				lblPwdNew.IsEnabled = !chkNoPwd.IsToggled;
				txtPwdNew.IsEnabled = !chkNoPwd.IsToggled;
				lblPwdRepeat.IsEnabled = !chkNoPwd.IsToggled;
				txtPwdRepeat.IsEnabled = !chkNoPwd.IsToggled;
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}
	}
}
