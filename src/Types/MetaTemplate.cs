/*
 * Defines string codes for capitalisation styles and input kinds, and a template for one metadata
 * field that carries its label, description, input kind, length limit, tips and capitalisation
 * style and can apply that style to text.
 */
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

		// The text as capStyle wants it: all upper case, or a capital at the start of each word or sentence.
		public string ApplyCapStyle(string text)
		{
			if (capStyle == CapType.CAP_ALL)
				return text.ToUpper();
			// Any other style, including no_cap or an unknown code, returns the text unchanged;
			// the two styles below only raise case and never lower it.
			if (capStyle != CapType.CAP_WORD && capStyle != CapType.CAP_SENT)
				return text;

			var chars = text.ToCharArray();
			bool capNext = true;
			for (int i = 0; i < chars.Length; i++)
			{
				// Only a letter or digit uses up the pending capital, so leading spaces or
				// punctuation are passed over; with sentence style "ok. fine" becomes "Ok. Fine".
				if (capNext && char.IsLetterOrDigit(chars[i]))
				{
					chars[i] = char.ToUpper(chars[i]);
					capNext = false;
				}
				// Word style re-arms after whitespace and sentence style after a full stop,
				// exclamation or question mark, so the next letter or digit is raised.
				if (capStyle == CapType.CAP_WORD ? char.IsWhiteSpace(chars[i]) : ".!?".IndexOf(chars[i]) >= 0)
					capNext = true;
			}
			return new string(chars);
		}
	}

	
}
