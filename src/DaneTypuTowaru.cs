/*
 * Plain data holder for a goods type with its name and two flags.
 */
namespace ObveNor
{
	public class DaneTypuTowaru
	{
		public string Nazwa { get; set; }
		public TypTowaru Typ { get; set; }
		public bool Towar { get; set; }
		public bool Opakowanie { get; set; }
	}
}
