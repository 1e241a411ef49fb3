/*
 * Checks how SerializableRunState loads run saves by version: an old save is promoted to the
 * current version and loaded, a later or beta version is refused with a logged error, and a
 * damaged document fails in the loader. RunStateJson builds a minimal run save by hand, varying
 * only the version, the auxiliary systems and the squadrons fields.
 */
using System.Linq;
using CryingSuns.Serialization;
using LitJson;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Serialization
{
	[Collection("Engine")]
	public class SaveBaseTests
	{
		private static string RunStateJson(string _version, string _auxiliarySystems, string _squadrons = "[]")
		{
			return "{\"saveVersion\":\"" + _version + "\",\"runRandomizer\":{\"seed\":7,\"generationCount\":12},\"sectorRandomizer\":{\"seed\":8,\"generationCount\":0},"
				+ "\"sectorNavigationModel\":{\"currentTurn\":2,\"graph\":{\"systems\":[],\"systemConnections\":[],\"randomizer\":{\"seed\":9,\"generationCount\":0}}},"
				+ "\"battleshipId\":\"bs.first\",\"squadrons\":" + _squadrons + ",\"weapons\":[],\"officers\":[],\"upgrades\":{\"items\":[]},"
				+ "\"auxiliarySystems\":" + _auxiliarySystems + ",\"questsInProgress\":[],\"lastShopsSeen\":[],\"fuelAmount\":5}";
		}

		[Fact]
		public void ARunSavedByVersion103IsPromotedThenLoaded()
		{
			Engine.Reset();
			// The auxiliary systems are saved as plain keys, one of them empty; after loading only
			// aux.boomer remains, as an entry with paramInt1 of 0.
			string saved = RunStateJson("1.0.3", "[\"aux.boomer\",\"\"]");
			Assert.Equal("1.0.3", AbstractSerializableSaveData.LoadVersion(JsonMapper.ToObject(saved)));

			SerializableRunState run = SerializableRunState.DeserializeFromJson(saved);

			Assert.False(run.HasErrors);
			Assert.Empty(run.LoggedErrors);
			Assert.Equal(SerializableStateCondition.Complete, run.Condition);
			// saveVersion holds CURRENT_VERSION instead of 1.0.3, which shows the promotion ran.
			Assert.Equal(SerializableRunState.CURRENT_VERSION, run.saveVersion);
			Assert.Equal("aux.boomer", Assert.Single(run.auxiliarySystems).auxSysKey);
			Assert.Equal(0, run.auxiliarySystems[0].paramInt1);
			Assert.Equal(5, run.fuelAmount);
			Assert.Equal(12, run.runRandomizer.generationCount);

			// written again, it loads at the current version without a promotion
			SerializableRunState reloaded = SerializableRunState.DeserializeFromJson(run.ToJson());
			Assert.False(reloaded.HasErrors);
			Assert.Equal("aux.boomer", Assert.Single(reloaded.auxiliarySystems).auxSysKey);
			Assert.Equal("bs.first", reloaded.battleshipId);
		}

		[Fact]
		public void ErrorsOfThePromotersAndOfTheLoaderAreReported()
		{
			Engine.Reset();

			// 9.0.0 is later than the loader accepts, so loading stops with one
			// IncompatibleLaterVersion error and fuelAmount keeps its default 0 instead of the
			// saved 5.
			SerializableRunState later = SerializableRunState.DeserializeFromJson(RunStateJson("9.0.0", "[]"));
			Assert.True(later.HasErrors);
			Assert.Equal(SerializationErrorType.IncompatibleLaterVersion, Assert.Single(later.LoggedErrors).errorType);
			Assert.Equal(SerializableStateCondition.Failed, later.Condition);
			Assert.Equal(0, later.fuelAmount);

			// 1.0.1 is refused with a single BetaVersionChange error.
			SerializableRunState beta = SerializableRunState.DeserializeFromJson(RunStateJson("1.0.1", "[]"));
			Assert.Equal(SerializationErrorType.BetaVersionChange, Assert.Single(beta.LoggedErrors).errorType);

			// a damaged file (a squadron list that is not a list) fails in the loader
			SerializableRunState damaged = SerializableRunState.DeserializeFromJson(RunStateJson("1.0.4", "[]", "12"));
			Assert.True(damaged.HasErrors);
			Assert.Equal(SerializableStateCondition.Failed, damaged.Condition);
			// The loader's failure shows up as UnknownErrorType among the logged errors, not
			// necessarily as the only one.
			Assert.Contains(damaged.LoggedErrors, error => error.errorType == SerializationErrorType.UnknownErrorType);

			// the next load starts clean
			Assert.False(SerializableRunState.DeserializeFromJson(RunStateJson("1.0.4", "[]")).HasErrors);
		}
	}
}
