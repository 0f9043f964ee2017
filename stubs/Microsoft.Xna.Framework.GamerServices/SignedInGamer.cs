// A sign-in and store stand-in for XNA 4's Microsoft.Xna.Framework.GamerServices, written from
// this game's calls. Nobody signs in here.
namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>
	/// A signed-in player and the controller they use.
	/// </summary>
	public class SignedInGamer : Gamer
	{
		private PlayerIndex mPlayerIndex;

		public PlayerIndex PlayerIndex { get { return mPlayerIndex; } }

		public SignedInGamer(PlayerIndex playerIndex)
		{
			mPlayerIndex = playerIndex;
		}
	}
}
