namespace VELROREN
{
	public static class mdlConst
	{
		// App.ActivityResultType values; MainActivity.OnActivityResult restores from the picker's file (1).
		public enum eOneDriveRequest { Picker = 1, Saver }
	}
}
