// A sign-in and store stand-in for XNA 4's Microsoft.Xna.Framework.GamerServices, written from
// this game's calls. It has no store: the game is an unpaid trial.
namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>
	/// The system overlay and the licence answer.
	/// </summary>
	public static class Guide
	{
		private static bool mIsTrialMode = true;

		/// <summary>
		/// No overlay is ever shown.
		/// </summary>
		public static bool IsVisible { get { return false; } }

		/// <summary>
		/// True (an unpaid trial) unless code sets it otherwise; no setting, file or environment
		/// variable changes it. Tests that need the paid game set it themselves.
		/// </summary>
		public static bool IsTrialMode
		{
			get { return mIsTrialMode; }
			set { mIsTrialMode = value; }
		}
	}
}
