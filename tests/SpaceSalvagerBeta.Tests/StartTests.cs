using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

using SpaceSalvagerBeta.Components.Services;

namespace SpaceSalvagerBeta.Tests
{
	public class StartTests
	{
		[Fact]
		public void LoadingSkipsOnEnterThenWaitsForAKeyToJoin()
		{
			using (GameHost host = GameHost.Start())
			{
				Assert.True(host.Get(game => game.Components.OfType<Loading>().Any()));
				host.WaitFor(game => game.MyServices != null, what: "loading to finish");
				host.Frames(5);
				host.Press(Keys.Enter);
				host.WaitFor(game => !game.Components.OfType<Loading>().Any(), what: "the skip");

				// "Press Any Key or Button" waits: nobody joins without a key.
				host.Frames(30);
				Assert.Equal(MyServices.State.Ended, host.Get(game => game.MyServices.ServicesState));
				Assert.Empty(host.Get(game => game.MyServices.Players));

				host.Press(Keys.Space);
				host.WaitFor(game => game.MyServices.Players.Count == 1, what: "a player to join");
				Assert.Equal(PlayerIndex.Four, host.Get(game => game.MyServices.Players[0].PlayerIndex));
			}
		}
	}
}
