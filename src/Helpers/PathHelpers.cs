/*
 * Builds the local photo path and the remote storage key and URL for an estimate's media items.
 */
using System;
using System.Linq;
using System.Text;
using IxteRex.Logic;
using IxteRex.Types;

namespace IxteRex.Helpers
{
	public class PathHelpers
	{
		public static string GetNewPhotoPath(Estimate est, string fileName = null)
		{
			// Without a fileName, the current tick count becomes a new .jpg name under the
			// estimate's folder.
			return Consts.PhotosFolder + Consts.DirSep + est.Id + Consts.DirSep +
				   (fileName ?? (DateTime.Now.Ticks + ".jpg"));
		}
		public static string GetAmazonPath(Estimate est,MediaItem item)
		{

			string filePath = SettingTool.GetString(Consts.AccountCode, "") + "/";
			if(est.MetaData.Values.Count>0)
				filePath += est.MetaData.Values.Take(2).MyJoin("_");

			// The estimate id always follows "_", so with no metadata, account "AC", id 7 and file
			// x.jpg, the key is "AC/_7/x.jpg".
			filePath += "_" + est.Id + "/";

			filePath += Bridge.Path.GetFileName(item.RelativePath);
			return filePath;
		}
		public static string GetAmazonUrl(string amazonPath)
		{
			return string.Format("https://photo-store.s3.example/{0}", amazonPath);
		}
	}
}
