/*
 * Tests of the fake lighting: each test builds lights and consumers from new game objects, sets
 * their serialized fields through Engine, runs one Engine.Step, then reads what the consumers
 * wrote. The first test checks which lights reach a consumer and in what order. The second checks
 * what ends up in a renderer's property block.
 */
using CryingSuns.Rendering;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Rendering
{
	[Collection("Engine")]
	public class FakeLightTests
	{
		private static FakeLight AddLight(string _name, Transform _parent, Vector3 _position, FakeLightType _type, int _priority, Color _color)
		{
			// The object stays inactive until its type, priority and colour are set, so the light
			// is first enabled with these values and not with the defaults AddComponent gives it.
			GameObject lightObject = new GameObject(_name);
			lightObject.SetActive(false);
			lightObject.transform.SetParent(_parent, false);
			lightObject.transform.position = _position;
			FakeLight light = lightObject.AddComponent<FakeLight>();
			Engine.SetSerialized(light, "lightType", _type);
			Engine.SetSerialized(light, "priority", _priority);
			light.color = _color;
			lightObject.SetActive(true);
			return light;
		}

		// A light's colour and intensity (1) as the consumers write them for the shaders.
		private static Vector4 Lit(Color _color)
		{
			return new Vector4(_color.r, _color.g, _color.b, 1f);
		}

		[Fact]
		public void AConsumerIsLitByTheLightsThatReachItHighestPriorityThenNearestFirst()
		{
			Engine.Reset();
			GameObject ship = new GameObject("Ship");
			ship.AddComponent<MeshRenderer>();
			FakeLightConsumerProxy proxy = ship.AddComponent<FakeLightConsumerProxy>();
			DiffuseLights diffuse = ship.AddComponent<DiffuseLights>();
			AddLight("Far", null, new Vector3(3f, 0f, 0f), FakeLightType.Point, 0, Color.green);
			AddLight("Near", null, new Vector3(1f, 0f, 0f), FakeLightType.Point, 0, Color.red);
			AddLight("Sun", null, new Vector3(500f, 0f, 0f), FakeLightType.Directional, 2, Color.blue);
			AddLight("OutOfRange", null, new Vector3(50f, 0f, 0f), FakeLightType.Point, 5, Color.white);
			AddLight("ShipsOwn", ship.transform, Vector3.zero, FakeLightType.Point, 9, Color.yellow);

			Engine.Step();

			// Sun comes first at priority 2, then the two priority-0 lights by distance: Near at 1
			// before Far at 3. OutOfRange is left out despite its priority 5, and so is the ship's
			// own child light.
			Assert.Equal(3, proxy.LightCount);
			Assert.Equal(Lit(Color.blue), proxy.lightColorsAndIntensities[0]);
			Assert.Equal(Lit(Color.red), proxy.lightColorsAndIntensities[1]);
			Assert.Equal(Lit(Color.green), proxy.lightColorsAndIntensities[2]);
			// Each position entry holds the light's type in its w component; index 1 is Near at
			// (1, 0, 0).
			Assert.Equal(new Vector4(1f, 0f, 0f, (float)FakeLightType.Point), proxy.lightPositionsAndTypes[1]);
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			diffuse.Renderer.GetPropertyBlock(block);
			Assert.Equal(3f, block.GetFloat("_DiffuseLightCount"));

			// With ListedAndAuto the ship's own light is counted too, and at priority 9 it goes
			// first.
			proxy.ConfigureDetectionStrategy(LightSourcesDetectionStrategy.ListedAndAuto, false, -1);
			Engine.Step();

			Assert.Equal(4, proxy.LightCount);
			Assert.Equal(Lit(Color.yellow), proxy.lightColorsAndIntensities[0]);
		}

		[Fact]
		public void AConsumerMergingWithItsRenderersBlockKeepsItAndAddsItsGroupsProperties()
		{
			Engine.Reset();
			GameObject ship = new GameObject("Ship");
			ship.AddComponent<MeshRenderer>();
			ship.AddComponent<DiffuseLights>();
			MaterialPropertyBlockGroup group = ship.AddComponent<MaterialPropertyBlockGroup>();
			GameObject hull = new GameObject("Hull");
			hull.transform.SetParent(ship.transform, false);
			SpriteRenderer hullRenderer = hull.AddComponent<SpriteRenderer>();
			SpriteColorReplacer consumer = hull.AddComponent<SpriteColorReplacer>();
			Engine.SetSerialized(consumer, "materialPropertyBlockGroup", group);
			// The consumer merges into the renderer's current block, so the _Existing value set
			// below must still be there after the step.
			Engine.SetSerialized(consumer, "mergeWithExistingBlock", true);
			MaterialPropertyBlock existing = new MaterialPropertyBlock();
			existing.SetFloat("_Existing", 2f);
			hullRenderer.SetPropertyBlock(existing);
			AddLight("Near", null, new Vector3(1f, 0f, 0f), FakeLightType.Point, 0, Color.red);

			Engine.Step();

			MaterialPropertyBlock block = new MaterialPropertyBlock();
			hullRenderer.GetPropertyBlock(block);
			Assert.Equal(2f, block.GetFloat("_Existing"));
			// The group's properties come from DiffuseLights on the parent, lit by the single Near
			// light.
			Assert.Equal(1f, block.GetFloat("_DiffuseLightCount"));
		}
	}
}
