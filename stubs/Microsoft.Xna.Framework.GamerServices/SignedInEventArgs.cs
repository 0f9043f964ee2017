// A sign-in and store stand-in for XNA 4's Microsoft.Xna.Framework.GamerServices, written from
// this game's calls. Nobody signs in here.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>
	/// Tells who signed in.
	/// </summary>
	public class SignedInEventArgs : EventArgs
	{
		private SignedInGamer mGamer;

		public SignedInGamer Gamer { get { return mGamer; } }

		public SignedInEventArgs(SignedInGamer gamer)
		{
			mGamer = gamer;
		}
	}
}
