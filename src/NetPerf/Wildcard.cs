namespace System.Text.RegularExpressions
{
	/// <summary>
	/// A file name pattern in which '*' stands for any run of characters and '?' for any one character.
	/// </summary>
	public class Wildcard : Regex
	{
		/// <summary>
		/// Escaping first keeps other characters literal; "*.dll" becomes "^.*\.dll$" and matches
		/// "A.DLL".
		/// </summary>
		public Wildcard(string pattern)
			: base("^" + Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase)
		{
		}
	}
}
