#if !PER_FAVOR_NO_CS_0168
#pragma warning disable 0168
#endif


using TeldeTix;

namespace TeldeTix.Mobile
{
	/// <summary>
	/// A class to wrap up the hard-coded attribute names (so you only
	/// have to go look here to change them).
	/// </summary>
	public static class SVXml
	{
		public static char ATT_SESSION_TYPE = 'Q';
		public static char ATT_SESSION_SUBTYPE = 'R';
		public static char ATT_FILENAME = 'J';
		public static char ATT_SESSION_NAME = 'U';
		public static char ATT_DIRECTORY = 'K';
	}
} // Namespace TeldeTix.Mobile
