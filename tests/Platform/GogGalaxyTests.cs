/*
 * Checks that a GOG Galaxy connector becomes the instance and is initialized as soon as its
 * GameObject activates, but reports a signed-in, logged-on user with a Galaxy ID only after one
 * engine step.
 */
using CryingSuns.PlatformConnectors;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Platform
{
	[Collection("Engine")]
	public class GogGalaxyTests
	{
		[Fact]
		public void ConnectorSignsTheLocalUserInAtItsFirstFrame()
		{
			Engine.Reset();
			GameObject go = new GameObject("GOG");
			go.SetActive(false);
			GOGGalaxyConnector connector = go.AddComponent<GOGGalaxyConnector>();
			Engine.SetSerialized(connector, "clientID", "client");
			Engine.SetSerialized(connector, "clientSecret", "secret");
			go.SetActive(true);

			Assert.Same(connector, GOGGalaxyConnector.Instance);
			Assert.True(connector.Initialized);
			Assert.False(connector.IsSignedIn(true));

			Engine.Step();

			Assert.True(connector.IsSignedIn(true));
			Assert.True(connector.IsLoggedOn(true));
			Assert.NotNull(connector.UserGalaxyID);
		}
	}
}
