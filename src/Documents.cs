/*
 * Plain data holders: EcrDocumentHeader carries a type string, and EcrDocumentInfo carries
 * pamiecChr, JPKID and a TypDokumentu.
 */
namespace ObveNor
{
	public class EcrDocumentHeader
	{
		public string type { get; set; }
	}

	public class EcrDocumentInfo
	{
		public int pamiecChr { get; set; }
		public long JPKID { get; set; }
		public TypDokumentu typ { get; set; }
	}
}
