/*
 * Describes one media file by relative path, compressed flag and image date, with empty strings as
 * defaults.
 */
namespace IxteRex.Types
{
    public class MediaItem
    {
		public string RelativePath;
		public bool IsCompressed;
		public string ImageDate ="";

		public MediaItem()
		{
			this.RelativePath = "";
		}

		public MediaItem(string relativePath, string imageDate, bool isCompressed = false)
		{
			this.RelativePath = relativePath;
			this.IsCompressed = isCompressed;
			this.ImageDate = imageDate;
		}
    }
}
