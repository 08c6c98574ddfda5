/*
 * Holds one estimate in memory: its media items, named metadata values, a send type, and ids that
 * start at -1.
 */
using System;
using System.Collections.Generic;

namespace IxteRex.Types
{
   public class Estimate
	{
		public int Id= -1;
		public DateTime DateModified = DateTime.Now;
		public List<MediaItem> MediaItems = new List<MediaItem>();
		public Dictionary<string, string> MetaData = new Dictionary<string, string>();
		public int ServerId = -1;
		public int SendType;
    }
}
