/*
 * Constants shared by the app: the path separator, the database path, the photos folder, a minimum
 * photo size, and the keys AppSettings stores its settings under.
 */
using Windows.Storage;

namespace IxteRex.Helpers
{
	public static class Consts
	{
		public const char DirSep = '/';
		public static readonly string DatabaseFile = System.IO.Path.Combine(ApplicationData.Current.LocalFolder.Path, "IxteRex.db");
		public const string PhotosFolder = "Photos";
		public const int MinPhotoSize = 1024;

		public const string AccountCode = "account_code";
		public const string CreatedBy = "created_by";
		public const string Email = "email";
		public const string KeyUniqueId = "unique_id";
		public const string CameraId = "camera_id";
		public const string IsStages = "is_stages";
	}
}
