using System.Collections.Generic;

namespace IxteRex.Types
{
	public class CapType
	{
		public CapType()
		{
		}
		public static string CAP_ALL = "all_cap";
		public static string CAP_WORD = "word_cap";
		public static string CAP_SENT = "sent_cap";
		public static string CAP_NO = "no_cap";
	}

	public class MetaInputType
	{
		public static string ACCOUNT = "acc";
		public static string TEXT = "text";
		public static string NUMBER = "num";
		public static string DATE = "date";
		public static string OWNER = "owner";
		public static string BARCODE = "barcode";
		public static string BARCODE_REGN = "barcode_regn";
		public static string EMAIL = "email";
		public static string NOTES = "notes";

		public MetaInputType()
		{
		}
	}

	public class MetaTemplate
	{
		public int id;
		public string name;
		public string description;
		public int compulsory;
		public string inputType = MetaInputType.TEXT;
		public string dateFormat = "";
		public int length = 20;
		public List<string> tips = new List<string>();
		public string capStyle = CapType.CAP_SENT;

		public MetaTemplate()
		{
			this.name = "";
			this.description = "";
		}
		public MetaTemplate(string name, string description)
		{
			this.name = name;
			this.description = description;
		}
	}

	
}
