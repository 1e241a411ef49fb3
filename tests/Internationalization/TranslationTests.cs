/*
 * Checks translation lookup: a tab-separated sheet read into a pack, with its variables replaced,
 * and the marker i18n.t returns for a key it lacks.
 */
using CryingSuns.Tools.CSV;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Internationalization
{
	[Collection("Engine")]
	public class TranslationTests
	{
		[Fact]
		public void SheetReadIntoAPackTranslatesEachKeyWithItsVariablesReplaced()
		{
			Engine.Reset();
			// Each line is a key, a tab and its text; [newline] becomes a line break, as the
			// second assertion shows.
			string sheet = "cs.greeting\tWelcome aboard, {{name}}.\ncs.fleet\t{{COUNT}} ships[newline]in the {{sector}} sector";
			TranslationPack pack = ScriptableObject.CreateInstance<TranslationPack>();

			CSVReaderHelper.CSVtoTSP(CSVReaderHelper.SplitCsvGrid(sheet), pack);

			// The upper-case key finds cs.greeting, so lookup ignores case. The first variable
			// pair is filled with null and 0.
			Assert.Equal("Welcome aboard, Ada.", i18n.ReplaceVariables(pack.Translate("CS.GREETING"), null, 0, "name", "Ada"));
			Assert.Equal("3 ships\nin the Kaliban sector", i18n.ReplaceVariables(pack.Translate("cs.fleet"), "COUNT", 3, "sector", "Kaliban"));
			// The pack answers an unknown key with null, while i18n.t answers with the MT: marker,
			// as the next test shows.
			Assert.Null(pack.Translate("cs.unknown"));
		}

		[Fact]
		public void AKeyMissingFromTheLoadedPackIsAnsweredWithItsMarker()
		{
			Engine.Reset();
			i18n.CleanSingleton();

			Assert.Equal("MT:cs.no.such.key", i18n.t("cs.no.such.key"));
		}
	}
}
