/*
 * Generates display names for NPCs, commandos and navigation points of interest. It builds i18n
 * translation keys from fixed name lists and resolves them through i18n.t. Person names come from
 * per-faction, per-gender first-name tables and per-faction last-name tables; speaker keys shaped
 * like faction.gender.title are parsed, aliased and optionally wrapped in a translated title.
 * Planet, star system and station names instead walk reshuffled copies of their lists with static
 * cursors, so a name only repeats after its list has been used up, and they may add a translated
 * prefix or suffix. ResetNamesGeneration must run before those cyclic pickers, because it creates
 * the shuffled copies and zeroes the cursors. All randomness goes through the SeededRandomizer
 * passed in, so the order of draws inside each method shapes the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Navigation;
using CryingSuns.Tools.Internationalization;
using UnityEngine;

namespace CryingSuns.Tools;

/// <summary>
/// All state is static and shared by every caller, so the cursors and shuffled lists form one
/// sequence for the whole process rather than one per randomizer.
/// </summary>
public static class NameGenerator
{
	public const string FIRST_NAME_TRANSLATION_PREFFIX = "cs.generated.firstname.";

	public const string LAST_NAME_TRANSLATION_PREFFIX = "cs.generated.lastname.";

	public const string NAME_TRANSLATION_MALE_SUFFIX = "male.";

	public const string NAME_TRANSLATION_FEMALE_SUFFIX = "female.";

	/// <summary>
	/// Chance value handed to TestPercent in GenerateScrapperName for doubling the first vowel of a
	/// scrapper name outside RU and ZH.
	/// </summary>
	private const float SCRAPPER_VOWEL_DOUBLE_PERCENT = 0.25f;

	/// <summary>
	/// Chance value for repeating the final character of a generated scrapper name, for example
	/// turning Grok into Grokk.
	/// </summary>
	private const float SCRAPPER_LAST_CHAR_DOUBLE_PERCENT = 0.25f;

	/// <summary>
	/// Start of title keys; BuildSpecialNaming and PickTitleTranslationKeyForNpc write it inline as
	/// speakertitle. followed by faction, gender and title parts.
	/// </summary>
	private const string TITLE_TRANSLATION_PREFFIX = "speakertitle";

	/// <summary>
	/// GetScrapperFirstNameTranslationKey appends male. or female. and the lowered pre-generated
	/// name to this prefix.
	/// </summary>
	public const string SCRAPPER_FIRST_NAME_TRANSLATION_PREFFIX = "cs.generated.scrapper.firstname.";

	public const string PLANET_NAME_TRANSLATION_PREFFIX = "cs.planet.name.";

	public const string PLANET_SUFFIX_NAME_TRANSLATION_PREFFIX = "cs.planet.suffix.name.";

	public const string STAR_NAME_TRANSLATION_PREFFIX = "cs.star.name.";

	public const string STAR_NAME_PREFFIX_TRANSLATION_PREFFIX = "cs.star.preffix.name.";

	public const string STAR_NAME_SUFFIX_TRANSLATION_PREFFIX = "cs.planet.suffix.name.";

	public const string STATION_NAME_TRANSLATION_PREFFIX = "cs.station.name.";

	public const string STATION_SUFFIX_NAME_TRANSLATION_PREFFIX = "cs.station.suffix.name.";

	/// <summary>
	/// Chance values given to TestPercent by the prefix and suffix pickers. When a test fails, the
	/// picker returns an empty string, which the name builders read as no affix.
	/// </summary>
	private const float SYSTEM_PREFIX_PERCENT = 0.3f;

	private const float SYSTEM_SUFFIX_PERCENT = 0.15f;

	private const float PLANET_SUFFIX_PERCENT = 0.9f;

	private const float STATION_SUFFIX_PERCENT = 0.8f;

	/// <summary>
	/// Working copies of the source lists. ResetNamesGeneration creates them and EShuffle reorders
	/// them in place, so the public lists keep their written order. They are null until that reset
	/// runs.
	/// </summary>
	private static List<string> shuffledStationNames;

	private static List<string> shuffledSystemNames;

	private static List<string> shuffledPlanetNames;

	private static List<string> shuffledCommandoMaleNames;

	private static List<string> shuffledCommandoFemaleNames;

	private static List<string> shuffledPlanetSuffix;

	private static List<string> shuffledStationSuffix;

	private static List<string> shuffledSystemSuffix;

	private static List<string> shuffledSystemPrefix;

	/// <summary>
	/// Read by PickRandomFemaleFirstName and by the commando copy. Through ToList copies it also
	/// fills the empire, pirate and civilian female entries. Each entry is looked up under a
	/// cs.generated.firstname.female key built from its lowered form.
	/// </summary>
	public static List<string> femalePersonFirstName = new List<string>
	{
		"Juliette", "Lise", "Guénaëlle", "Caroline", "Nathalie", "Marine", "Louise", "Léa", "Manon", "Yui",
		"Rio", "Yuna", "Hina", "Koharu", "Hinata", "Mei", "Mio", "Saki", "Ayo", "Nia",
		"Zendaya", "Iminathi", "Minenhle", "Lesedi", "Thandolwethu", "Sophia", "Anastasia", "Anna", "Vasilisa", "Vera",
		"Alexandra", "Elena", "Irina", "Natalia", "Mary", "Shirley", "Janet", "Denise", "Diana", "Peggy",
		"Kim", "Amber", "Lucy", "Shaimaa", "Fatma", "Maha", "Reem", "Farida", "Aya", "Shahd",
		"Ashraqat", "Sahar", "Sofía", "María", "Lucía", "Martina", "Catalina", "Elena", "Emilia", "Valentina",
		"Paula", "Jing", "Ying", "Yan", "Li", "Xiaoyan", "Xinyi", "Jie", "Lili", "Xiaomei",
		"Tamar", "Avigail", "Hannah", "Noa", "Shira", "Talia", "Yael", "Sarah", "Lia", "Aadya",
		"Diya", "Saanvi", "Amaira", "Myra", "Aaradhya", "Anaya", "Riya", "Shanaya", "Seo-yeon", "Seo-yun",
		"Ji-woo", "Seo-hyeon", "Min-seo", "Yun-seo", "Chae-won", "Ha-yoon", "Ji-ah", "Hannah", "Maria", "Francisca",
		"Antônia", "Adriana", "Juliana", "Marcia", "Fernanda", "Patrícia", "Beatriz"
	};

	/// <summary>
	/// Male counterpart used by PickRandomMaleFirstName, the commando copy and the empire, pirate
	/// and civilian male entries, looked up under cs.generated.firstname.male keys.
	/// </summary>
	public static List<string> malePersonFirstName = new List<string>
	{
		"Sara", "Louis", "Julien", "Aymeric", "Uriel", "Vincent", "Frédéric", "Bertrand", "Mathias", "Christophe",
		"Haruto", "Yuto", "Sota", "Yuki", "Hayato", "Takeshi", "Ryusei", "Koki", "Sora", "Zane",
		"Taj", "Shaka", "Issa", "Tau", "Omari", "Ade", "Kellan", "Bobo", "Nikita", "Youri",
		"Alex", "Sergey", "Alexander", "Andrey", "Vlad", "Sasha", "Artem", "James", "John", "Bob",
		"Michael", "William", "David", "Richard", "Ian", "Joseph", "Youssef", "Ahmed", "Mahmoud", "Mustafa",
		"Yassin", "Ali", "Ibrahim", "Tareq", "Murad", "Santiago", "Mateo", "Juan", "Matías", "Nicolás",
		"Benjamín", "Pedro", "Tomás", "Thiago", "Cheng", "Feng", "Jian", "Jie", "Liang", "Ning",
		"Peng", "Wei", "Tao", "Noam", "Amit", "Ariel", "Daniel", "Isaac", "Ma'ayan", "Yuval",
		"Yahli", "Salomon", "Aarav", "Reyansh", "Vivaan", "Ayaan", "Vihaan", "Atharv", "Sai", "Advik",
		"Arjun", "Georgios", "Ioannis", "Kostas", "Dimitrios", "Nikolaos", "Panagiotis", "Vasileios", "Athanasios", "Christos",
		"Min-jun", "Seo-jun", "Joo-won", "Ye-jun", "Shi-woo", "Jun-seo", "Ji-hoon", "Gun-woo", "Hyun-woo", "João",
		"Diogo", "Rúben", "Tomás", "Paulo", "Luiz", "Antonio", "Jose"
	};

	/// <summary>
	/// Last names for generic persons and for the empire, pirate and civilian factions; each one is
	/// lowered to build its cs.generated.lastname key.
	/// </summary>
	public static List<string> personLastName = new List<string>
	{
		"Martin", "Dubois", "Lambert", "Rousseau", "Verne", "Meunier", "Roche", "Flaubert", "Sato", "Suzuki",
		"Takahashi", "Tanaka", "Watanabe", "Ito", "Yamamoto", "Nakamura", "Ajanlekoko", "Balewa", "Awolowo", "Akintola",
		"Obasanjo", "Solarin", "Igwe", "Ivanov", "Kuznetsov", "Popov", "Vasilev", "Petrov", "Sokolov", "Mikhailov",
		"Fedorov", "Bogdanov", "Smith", "Wilson", "Jackson", "Howard", "Hamilton", "Reiley", "Mills", "Douglas",
		"Moore", "Cohen", "Levi", "Friedman", "Ashkenazi", "Klein", "Gabbai", "Levin", "Segel", "Golan",
		"Wong", "lee", "Cheung", "Lau", "Chan", "Yeung", "Chow", "Tsui", "Ma", "Kumar",
		"Dev", "Singh", "Shah", "Mehta", "Nair", "Raju", "Mishra", "Sarkar", "Park", "Jeong",
		"Yun", "Kweon", "Sohn", "Seong", "Wun", "Seol", "Yeon", "Mytaras", "Andreas", "Karas",
		"Georgiou", "Gekas", "Panagos", "Stavros", "Samaris", "Xenakis", "Fernandez", "Rodríguez", "González", "García",
		"López", "Martínez", "Pérez", "Álvarez", "Gómez", "Gamal", "Khan", "Haddad", "Ali", "Ahmad",
		"Mahmoud", "Mohamed", "Hussain", "Nair", "Silva", "Santos", "Sousa", "Oliveira", "Pereira", "Lima",
		"Carvalho", "Almeida", "Cardoso"
	};

	/// <summary>
	/// Surnames that get a separate female translation key. The check is an exact, case-sensitive
	/// match against the spelling in this list, such as Petrov.
	/// </summary>
	private static List<string> personLastNameThatShouldBeGenderized = new List<string> { "Ivanov", "Kuznetsov", "Popov", "Vasilev", "Petrov", "Sokolov", "Mikhailov", "Fedorov", "Bogdanov" };

	/// <summary>
	/// Maps a canonical speaker key to the more specific speaker keys that borrow its naming.
	/// GetAlias returns the canonical key, so child.female is named like civilian.female. Entries
	/// are lowercase because PickRandomFullNameForNpc lowers the speaker key before the lookup.
	/// </summary>
	private static Dictionary<string, List<string>> randomNameAliases = new Dictionary<string, List<string>>
	{
		{
			"civilian.male",
			new List<string>
			{
				"child.male", "civilian.young.male", "civilian.male.bara", "colonist.male", "colonist.male.flesheaten.after", "colonist.male.flesheaten.before", "civilian.male.flesheaten.after", "civilian.male.flesheaten.before", "civilian.male.migrantshipcaptain", "civilian.male.smuggler"
			}
		},
		{
			"civilian.female",
			new List<string>
			{
				"civilian.female.slave", "child.female", "civilian.young.female", "civilian.female.asa", "colonist.female", "colonist.female.flesheaten.after", "colonist.female.flesheaten.before", "civilian.female.flesheaten.after", "civilian.female.flesheaten.before", "civilian.female.congresswoman",
				"civilian.female.smuggler"
			}
		},
		{
			"church.male",
			new List<string> { "church.male.b" }
		}
	};

	/// <summary>
	/// Scrapper consonant skeletons. Every entry holds a y at index 2, which GenerateScrapperName
	/// replaces with a vowel, so the result contains a vowel for the later doubling step.
	/// </summary>
	private static List<string> scrapperFirstNameRoot = new List<string>
	{
		"Blyk", "Bryk", "Bryj", "Bryz", "Clyk", "Cryk", "Dryk", "Dryz", "Glyk", "Gryk",
		"Klyk", "Kryk", "Kryj", "Kryz", "Mryk", "Plyk", "Pryk", "Slyk", "Skyk", "Styk",
		"Styj", "Skyj", "Skyz", "Tryk", "Vlyk", "Vryk", "Vryz"
	};

	/// <summary>
	/// Fixed scrapper names used instead of generated ones when the language is RU or ZH; each is
	/// resolved through its own scrapper translation key.
	/// </summary>
	public static List<string> scrapperMaleFirstNamePreGenerated = new List<string>
	{
		"Glik", "Grok", "Kriz", "Drok", "Prak", "Clak", "Grek", "Skukk", "Skeek", "Brej",
		"Kruj", "Kryj", "Droz", "Plek", "Vlaakk", "Plak", "Vriz", "Glok", "Vlokk", "Kroj"
	};

	public static List<string> scrapperFemaleFirstNamePreGenerated = new List<string>
	{
		"Gorik", "Variz", "Karak", "Saakuz", "Karuj", "Baruz", "Korukk", "Guurakk", "Piirok", "Kariz",
		"Korejj", "Miruk", "Taarokk", "Sookij", "Goruk", "Buraj", "Deriz", "Sitoj", "Satejj", "Saakuk"
	};

	public static List<string> churchMaleOnlyName = new List<string>
	{
		"Andronicus", "Polonius", "Gregorius", "Demetrius", "Benedict", "Severinus", "Chromium", "Caius", "Marcellus", "Eumenius",
		"Zachary", "Urban", "Primus", "Maximus", "Lucius", "Linus", "Julius", "Agathon", "Cassius"
	};

	public static List<string> churchFemaleOnlyName = new List<string>
	{
		"Celestine", "Agharta", "Oppia", "Veturia", "Camelia", "Vesuvia", "Primas", "Andronicas", "Demetrias"
	};

	/// <summary>
	/// Church titles used only when a church speaker key carries no title. One is chosen at random
	/// and combined with the gender into speakertitle.church.&lt;gender&gt;.&lt;title&gt;.
	/// </summary>
	private static List<string> churchDefaultTitle = new List<string> { "zealot", "brother", "father" };

	public static List<string> houseasFemaleFirstName = new List<string>
	{
		"Seo-yeon", "Seo-yun", "Ji-woo", "Seo-hyeon", "Min-seo", "Yun-seo", "Chae-won", "Ha-yoon", "Ji-ah", "Yui",
		"Rio", "Yuna", "Hina", "Koharu", "Hinata", "Mei", "Mio", "Saki"
	};

	public static List<string> houseasMaleFirstName = new List<string>
	{
		"Min-jun", "Seo-jun", "Joo-won", "Ye-jun", "Shi-woo", "Jun-seo", "Ji-hoon", "Gun-woo", "Hyun-woo", "Haruto",
		"Yuto", "Sota", "Yuki", "Hayato", "Takeshi", "Ryusei", "Koki", "Sora"
	};

	public static List<string> houseasLastName = new List<string> { "Akibara", "Sung" };

	public static List<string> housekbFemaleFirstName = new List<string>
	{
		"Ursula", "Eva", "Antônia", "Paz", "Ingrid", "Heike", "Frida", "Beatriz", "Ruth", "Rina"
	};

	public static List<string> housekbMaleFirstName = new List<string>
	{
		"Hermann", "Josef", "Aureliano", "Hernan", "Karl", "Clint", "John", "Khonrad", "Wilhelm", "Bill",
		"Ezequiel", "Lazaro", "Domingo", "Joao", "Luiz", "Joaquin", "Eusebio"
	};

	public static List<string> housekbLastName = new List<string> { "Kosh", "Buendia", "Aguirre", "Wagner", "Santana", "Osborn" };

	public static List<string> phalanxMaleOnlyName = new List<string>
	{
		"Attila", "Miltiades", "Musashi", "Khan", "Maahes", "Kāveh", "Kovas", "Segomo", "Chiyou", "Týr",
		"Deimos", "Proioxis", "Hadúr", "Takemikazuchi", "Belus", "Nergal", "Tlaloc", "Tūmatauenga", "Ogoun"
	};

	public static List<string> phalanxFemaleOnlyName = new List<string>
	{
		"Athena", "Sekhmet", "Oya", "Kaihime", "Kali", "Ifri", "Menhit", "Oya", "Anann", "Sandraudiga",
		"Freyja", "Hera", "Keres", "Nirrti", "Agasaya"
	};

	public static List<string> pragmahFemaleOnlyName = new List<string>
	{
		"Jezebel", "Cassiel", "Kepharel", "Raziel", "Samael", "Shamsiel", "Sariel"
	};

	public static List<string> pragmahMaleOnlyName = new List<string>
	{
		"Melchizedek", "Cassiel", "Kepharel", "Raziel", "Samael", "Abel", "Caleb", "Enoch", "Nimrod", "Hazael",
		"Uriel", "Isaiah", "Jeremiah", "Ezekiel", "Amos", "Obadiah", "Nahum", "Habakkuk", "Zephaniah", "Haggai",
		"Zechariah"
	};

	private static List<string> pragmahDefaultTitle = new List<string> { "Pragma" };

	/// <summary>
	/// The only third key segments that allow an NPC to be named and that trigger title wrapping,
	/// as in civilian.male.captain. Any other third segment yields no name.
	/// </summary>
	public static List<string> defaultAllowedTitleKey = new List<string> { "boss", "captain", "governor" };

	/// <summary>
	/// Keys have the form faction.gender. Static initializers run in textual order, so every list
	/// referenced here is declared above and already filled; moving this dictionary higher would
	/// store null lists. Both scrapper genders share the root list because gender is applied later
	/// by GenerateScrapperName. A faction missing from this table gets a null first name and
	/// therefore no full name.
	/// </summary>
	public static Dictionary<string, List<string>> firstNameListPerFactionPerGender = new Dictionary<string, List<string>>
	{
		{ "scrapper.male", scrapperFirstNameRoot },
		{ "scrapper.female", scrapperFirstNameRoot },
		{ "houseas.male", houseasMaleFirstName },
		{ "houseas.female", houseasFemaleFirstName },
		{ "housekb.male", housekbMaleFirstName },
		{ "housekb.female", housekbFemaleFirstName },
		{ "empire.male", malePersonFirstName.ToList() },
		{ "empire.female", femalePersonFirstName.ToList() },
		{ "pirate.male", malePersonFirstName.ToList() },
		{ "pirate.female", femalePersonFirstName.ToList() },
		{ "civilian.male", malePersonFirstName.ToList() },
		{ "civilian.female", femalePersonFirstName.ToList() },
		{ "pragmah.male", pragmahMaleOnlyName },
		{ "pragmah.female", pragmahFemaleOnlyName },
		{ "phalanx.male", phalanxMaleOnlyName },
		{ "phalanx.female", phalanxFemaleOnlyName },
		{ "church.male", churchMaleOnlyName },
		{ "church.female", churchFemaleOnlyName }
	};

	private static Dictionary<string, List<string>> lastNameListPerFaction = new Dictionary<string, List<string>>
	{
		{ "houseas", houseasLastName },
		{ "housekb", housekbLastName },
		{ "empire", personLastName.ToList() },
		{ "pirate", personLastName.ToList() },
		{ "civilian", personLastName.ToList() }
	};

	/// <summary>
	/// Faction-specific replacements for a generic title, keyed as faction.title. Only the boss
	/// title is overridden, and only for these four factions.
	/// </summary>
	private static Dictionary<string, List<string>> specificTitleKeysPerFaction = new Dictionary<string, List<string>>
	{
		{
			"houseas.boss",
			new List<string> { "kusho", "kashira" }
		},
		{
			"housekb.boss",
			new List<string> { "marshal", "commander" }
		},
		{
			"scrapper.boss",
			new List<string> { "boss", "chief" }
		},
		{
			"church.boss",
			new List<string> { "archbishop", "cardinal" }
		}
	};

	/// <summary>
	/// Reverse lookup used by GetNarratorFaction. When the first segment of a speaker key is empty
	/// or fails IsValid, the faction whose list holds that segment is returned.
	/// </summary>
	private static Dictionary<string, List<string>> speakerFactionAliases = new Dictionary<string, List<string>>
	{
		{
			"houseas",
			new List<string>()
		},
		{
			"housekb",
			new List<string>()
		},
		{
			"church",
			new List<string> { "CHURCH.MALE.B" }
		},
		{
			"empire",
			new List<string>()
		},
		{
			"pirate",
			new List<string>
			{
				"kyllumbarrezz.male", "PIRABEB"
			}
		},
		{
			"scrapper",
			new List<string> { "cikk" }
		}
	};

	/// <summary>
	/// Source lists for POI names. Each entry's lowered form is appended to its translation prefix,
	/// so Thalatea becomes cs.planet.name.thalatea.
	/// </summary>
	public static List<string> planetsName = new List<string>
	{
		"Thalatea", "Chalimede", "Sycora", "Eladus", "Anandora", "Hyperis", "Thaldene", "Thelia", "Helxinoe", "Sinomia",
		"Prosalia", "Erionn", "Eleon", "Saros", "Kleia", "Basilia", "Kerut", "Ekata", "Maali", "Yorix",
		"Theus", "Faris", "Aoedeia", "Kerberon", "Encelarie", "Beriz", "Umbai", "Hegemona", "Gomorra", "Dysnome",
		"Eukelara", "Erinometis", "Harpalypso", "Cymbaline", "Lagash", "Ismara", "Eëa", "Ogygia", "Hesperos", "Korell",
		"Ginaz", "Haddath", "Korvaz", "Q'in", "Xoth", "Yardrat", "Ramor", "Cantara", "Sanvean", "Rakim",
		"Yulunga", "Jarett", "Gahan", "Genesis", "Hendrix", "Parson", "Ivalice", "Ramza", "Karn", "Trenzalore",
		"Isher", "Bressia", "Aaricia", "Vinea", "Zembria", "Ada", "Tindalos", "Soro", "Palavax", "Primordia",
		"Valeera", "Solaria", "Argandis", "Blatra", "Aterral", "Himelor", "Zegema"
	};

	public static List<string> systemsName = new List<string>
	{
		"Alamali", "Gatrix", "Ruchbia", "Nunkib", "Maiam", "Eltais", "Albarin", "Mahasich", "Acheat", "Celbaran",
		"Alnash", "Alram", "Marfak", "Aldebarid", "Ksorab", "Algenubi", "Aschubbah", "Aldhib", "Leshmet", "Kochara",
		"Yildus", "Nascherkad", "Beten", "Dschernar", "Hadalshai", "Furus", "Charan", "Alderakis", "Kocha", "Thaulk",
		"Thfak", "Terid", "Takra", "Theri", "Kepler", "Sanjiang", "Qidon", "Zelpha", "Achir", "Alchibah",
		"Sheratz", "Edasim", "Keidon", "Alsuud", "Sadar", "Nephact", "Albara", "Alphernar", "Zedar", "Ascellus",
		"Navior", "Algiedi", "Mesat", "Thalleth", "Beneb", "Elegia", "Seamus", "Emmeleia", "Kuti", "Lucia",
		"Tietra", "Kefka", "Shima", "Mara", "Eridani", "Cygni", "Pegasus", "Fusang", "Qinglóng", "Xuanwu",
		"Byakko", "Jujak", "Oberhausen", "Ussoperis", "Celsius", "Dracooxen", "Bauersfenlio", "Tanagra", "Biewersteron", "Aideron",
		"Vaesoli", "Horus", "Nouryh", "Zoharine", "Carnagia", "Essenonvideri", "Callaway", "Ziheng", "Vosegus"
	};

	public static List<string> systemsPrefix = new List<string> { "Alpha", "Beta", "Gamma", "Delta", "Zeta", "Rho", "Tau", "Omega", "Omicron" };

	public static List<string> systemsSuffix = new List<string> { "Australis", "Borealis", "Prior", "Majoris", "B" };

	public static List<string> stationsName = new List<string>
	{
		"Teleon", "Krovax", "Kern", "Vrax", "Hyperion", "Kalinin", "Grad'eth", "Levitium", "Chiron", "Akeron",
		"Ashem", "Raj", "Yamato", "Ajax", "Java", "Kalypso", "Torus", "Esperance", "Væranger", "Capricorn",
		"Aquarius", "Kantor", "Tchekov", "Hawking", "Ubik", "Samus", "Jeru", "Zalem", "Euler", "Gauss",
		"Gödel", "Andronicus", "Coriolan", "Henoch", "Zodd", "Rama", "Solaris", "Ticonderoga", "Phoebe", "Endurance",
		"Nerva", "Ragnar", "Tycho", "Rork", "Ægir", "Aria", "Nikopol", "Moebius", "Silmaril", "Femto",
		"Netero", "Nibelung", "Plato", "Aquilon", "Buzhou", "Yushan", "Penglai", "Gaochang"
	};

	public static List<string> planetSuffix = new List<string>
	{
		"Prime", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "Primus",
		"Secondus", "Nova", "Minor", "Major"
	};

	public static List<string> stationSuffix = new List<string>
	{
		"Alpha", "2", "3", "4", "5", "6", "7", "8", "9", "Omega",
		"Sigma"
	};

	/// <summary>
	/// Cursors into the shuffled copies. A value of 0 tells the next pick to reshuffle; the cursor
	/// then advances before reading, so a fresh cycle starts at index 1. The cycle ends when the
	/// modulo brings the cursor back to 0: that call reads index 0, and the following call
	/// reshuffles.
	/// </summary>
	private static int planetNameIndex = 0;

	private static int systemNameIndex = 0;

	private static int stationNameIndex = 0;

	private static int commandosFemaleNameIndex = 0;

	private static int commandosMaleNameIndex = 0;

	private static int planetSuffixIndex = 0;

	private static int stationSuffixIndex = 0;

	private static int systemSuffixIndex = 0;

	private static int systemPrefixIndex = 0;

	/// <summary>
	/// Restarts every cyclic picker by copying each source list and zeroing the cursors, so the
	/// next pick of each kind reshuffles. Person and NPC name picks do not use this state.
	/// </summary>
	public static void ResetNamesGeneration()
	{
		shuffledStationNames = new List<string>(stationsName);
		shuffledSystemNames = new List<string>(systemsName);
		shuffledPlanetNames = new List<string>(planetsName);
		shuffledCommandoMaleNames = new List<string>(malePersonFirstName);
		shuffledCommandoFemaleNames = new List<string>(femalePersonFirstName);
		shuffledPlanetSuffix = new List<string>(planetSuffix);
		shuffledStationSuffix = new List<string>(stationSuffix);
		shuffledSystemSuffix = new List<string>(systemsSuffix);
		shuffledSystemPrefix = new List<string>(systemsPrefix);
		planetNameIndex = 0;
		systemNameIndex = 0;
		stationNameIndex = 0;
		commandosFemaleNameIndex = 0;
		commandosMaleNameIndex = 0;
		planetSuffixIndex = 0;
		stationSuffixIndex = 0;
		systemSuffixIndex = 0;
		systemPrefixIndex = 0;
	}

	/// <summary>
	/// Builds a generic full name from the shared person lists. The last name is drawn before the
	/// first name, and both draws use the same randomizer, so their order decides which draw each
	/// name gets. Female selects the female list and may select a female surname key; any other
	/// gender value uses the male list.
	/// </summary>
	public static string PickRandomPersonName(SeededRandomizer _randomizer, PersonGender _gender)
	{
		string firstName;
		string lastName = PickRandomLastName(_randomizer, _gender);
		firstName = ((_gender == PersonGender.Female) ? PickRandomFemaleFirstName(_randomizer) : PickRandomMaleFirstName(_randomizer));
		// The template key receives FIRSTNAME and LASTNAME parameters, which lets each language
		// order the two parts.
		return CryingSuns.Tools.Internationalization.i18n.t("cs.generic.officer.name", "FIRSTNAME", firstName, "LASTNAME", lastName);
	}

	public static string PickRandomFemaleFirstName(SeededRandomizer _randomizer)
	{
		// Picks from the unshuffled source list with no cursor, so repeats are possible, unlike
		// commando names.
		return GetFirstNameTranslation(_randomizer.PickFrom(femalePersonFirstName), PersonGender.Female);
	}

	public static string PickRandomMaleFirstName(SeededRandomizer _randomizer)
	{
		return GetFirstNameTranslation(_randomizer.PickFrom(malePersonFirstName), PersonGender.Male);
	}

	/// <summary>
	/// Example: Léa with Female gives cs.generated.firstname.female.léa. Every gender other than
	/// Female uses the male prefix.
	/// </summary>
	public static string GetFirstNameTranslationKey(string _firstName, PersonGender _gender)
	{
		return ((_gender == PersonGender.Female) ? ("cs.generated.firstname.female." + _firstName.ToLowerInvariant()) : ("cs.generated.firstname.male." + _firstName.ToLowerInvariant()));
	}

	public static string GetFirstNameTranslation(string _firstName, PersonGender _gender)
	{
		return CryingSuns.Tools.Internationalization.i18n.t(GetFirstNameTranslationKey(_firstName, _gender));
	}

	/// <summary>
	/// Gender defaults to Male, which always gives the neutral key. Example: Petrov with Female
	/// gives cs.generated.lastname.female.petrov, while Smith with Female stays
	/// cs.generated.lastname.smith.
	/// </summary>
	public static string GetLastNameTranslationKey(string _lastName, PersonGender _gender = PersonGender.Male)
	{
		string translationKey = "cs.generated.lastname." + _lastName.ToLowerInvariant();
		if (_gender == PersonGender.Female && personLastNameThatShouldBeGenderized.Contains(_lastName))
		{
			translationKey = "cs.generated.lastname.female." + _lastName.ToLowerInvariant();
		}
		return translationKey;
	}

	public static string GetLastNameTranslation(string _lastName, PersonGender _gender)
	{
		return CryingSuns.Tools.Internationalization.i18n.t(GetLastNameTranslationKey(_lastName, _gender));
	}

	/// <summary>
	/// Draws from personLastName only, whatever the faction; faction surnames go through
	/// PickRandomLastNameForNpc instead.
	/// </summary>
	public static string PickRandomLastName(SeededRandomizer _randomizer, PersonGender _gender)
	{
		return GetLastNameTranslation(_randomizer.PickFrom(personLastName), _gender);
	}

	private static string BuildSpecialNaming(string _name, string _factionKey, string _genderKey, SeededRandomizer _randomizer, string _titleKey = null)
	{
		string factionAndGenderKey = _factionKey + "." + _genderKey;
		return _factionKey switch
		{
			"pragmah" => CryingSuns.Tools.Internationalization.i18n.t("speakertitle." + _randomizer.PickFrom(pragmahDefaultTitle)).ToLowerInvariant() + " " + _name, 
			"church" => string.IsNullOrEmpty(_titleKey) ? CryingSuns.Tools.Internationalization.i18n.t("speakertitle." + factionAndGenderKey + "." + _randomizer.PickFrom(churchDefaultTitle), "name", _name) : _name, 
			_ => _name, 
		};
	}

	/// <summary>
	/// Linear search over every alias list. It returns the first canonical key whose list contains
	/// the exact speaker key, or null when none does, in which case the caller keeps the original
	/// key.
	/// </summary>
	private static string GetAlias(string _npcSpeakerKey)
	{
		foreach (string aliasKey in randomNameAliases.Keys)
		{
			foreach (string item in randomNameAliases[aliasKey])
			{
				if (item == _npcSpeakerKey)
				{
					return aliasKey;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same reverse search over speakerFactionAliases with an exact match; returns null when no
	/// list contains the segment.
	/// </summary>
	private static string GetNarratorFactionAlias(string _factionKey)
	{
		foreach (string aliasKey in speakerFactionAliases.Keys)
		{
			foreach (string item in speakerFactionAliases[aliasKey])
			{
				if (item == _factionKey)
				{
					return aliasKey;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Takes the first dot-separated segment, lowered; for Houseas.male.boss that is houseas. A
	/// valid segment is returned as is, while an empty or invalid one is replaced by its alias
	/// owner or null.
	/// </summary>
	public static string GetNarratorFaction(string _npcSpeakerKey)
	{
		string factionKey = _npcSpeakerKey.ToLower().Split('.')[0];
		return (string.IsNullOrEmpty(factionKey) || !factionKey.IsValid()) ? GetNarratorFactionAlias(factionKey) : factionKey;
	}

	/// <summary>
	/// Turns a speaker key of the form faction.gender[.title] into a translated name, or returns
	/// null when the key cannot be named. It lowers the key, swaps in its alias, splits it, picks
	/// and translates first and last names, joins them or applies faction special naming, and
	/// finally wraps the result in a title. Example: housekb.male.boss picks a housekb first and
	/// last name, joins them through cs.generic.officer.name, then wraps them with
	/// speakertitle.housekb.male.marshal or commander.
	/// </summary>
	public static string PickRandomFullNameForNpc(string _npcSpeakerKey, SeededRandomizer _randomizer = null)
	{
		string speakerKey = _npcSpeakerKey.ToLower();
		string alias = GetAlias(speakerKey);
		if (!string.IsNullOrEmpty(alias))
		{
			speakerKey = alias;
		}
		string fullName = null;
		string[] speakerKeyParts = speakerKey.ToLower().Split('.');
		// Only two- or three-part keys qualify. A single segment such as scrapper, or four or more
		// parts, returns null.
		bool canBeNamed = speakerKeyParts.Length > 1 && speakerKeyParts.Length < 4;
		// A third part must be a default title, so empire.male.captain is named while a key ending
		// in any other word gives null.
		if (speakerKeyParts.Length == 3)
		{
			canBeNamed = defaultAllowedTitleKey.Contains(speakerKeyParts[2]);
		}
		if (canBeNamed)
		{
			// Without a randomizer, each call creates a new SeededRandomizer(-1, 0).
			_randomizer = ((_randomizer == null) ? new SeededRandomizer(-1, 0) : _randomizer);
			string factionKey = speakerKeyParts[0];
			string genderKey = speakerKeyParts[1];
			string titleKey = ((speakerKeyParts.Length > 2) ? speakerKeyParts[2] : string.Empty);
			string factionAndGenderKey = factionKey + "." + genderKey;
			string firstName = PickRandomFirstNameForNpc(factionAndGenderKey, _randomizer);
			PersonGender personGender = PersonGender.Male;
			// Gender is Female when the second part contains female in any letter case, and Male
			// for anything else, including unknown values.
			if (genderKey.IndexOf("female", 0, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				personGender = PersonGender.Female;
			}
			// Scrapper names are already generated text, or already translated for RU and ZH, so
			// only names taken from the lists are looked up as first-name keys.
			if (firstName != null && !factionAndGenderKey.Contains("scrapper."))
			{
				firstName = GetFirstNameTranslation(firstName, personGender);
			}
			// Only the faction is passed, so the surname pick ignores gender; gender only chooses
			// the key in GetLastNameTranslation.
			string lastName = PickRandomLastNameForNpc(factionKey, _randomizer);
			if (lastName != null)
			{
				lastName = GetLastNameTranslation(lastName, personGender);
			}
			bool hasNoLastName = lastName == null;
			// A faction with no first-name list leaves firstName null and the result null, even if
			// a last name was found.
			if (firstName != null)
			{
				fullName = (hasNoLastName ? BuildSpecialNaming(firstName, factionKey, genderKey, _randomizer, titleKey) : CryingSuns.Tools.Internationalization.i18n.t("cs.generic.officer.name", "FIRSTNAME", firstName, "LASTNAME", lastName));
				if (!string.IsNullOrEmpty(titleKey) && defaultAllowedTitleKey.Contains(titleKey) && !factionKey.Contains("pragmah"))
				{
					fullName = CryingSuns.Tools.Internationalization.i18n.t(PickTitleTranslationKeyForNpc(factionKey, genderKey, titleKey, _randomizer), "name", fullName);
				}
			}
		}
		return fullName;
	}

	/// <summary>
	/// Builds a title key. When faction.title is listed, a faction-specific title replaces the
	/// generic one: scrapper.boss gives speakertitle.scrapper.&lt;gender&gt;.boss or .chief.
	/// Otherwise the generic form applies: empire with female and captain gives
	/// speakertitle.generic.female.captain.
	/// </summary>
	private static string PickTitleTranslationKeyForNpc(string _factionKey, string _genderKey, string _genericTitleKey, SeededRandomizer _randomizer)
	{
		string result = null;
		string key = _factionKey + "." + _genericTitleKey;
		if (specificTitleKeysPerFaction.TryGetValue(key, out var value))
		{
			if (value != null)
			{
				result = "speakertitle." + _factionKey + "." + _genderKey + "." + _randomizer.PickFrom(value);
			}
		}
		else
		{
			result = "speakertitle.generic." + _genderKey + "." + _genericTitleKey;
		}
		return result;
	}

	/// <summary>
	/// Picks from the faction-and-gender list; for scrapper keys, GenerateScrapperName turns the
	/// picked root into a full name. Returns null when the key is not in the table.
	/// </summary>
	private static string PickRandomFirstNameForNpc(string _factionAndGenderKey, SeededRandomizer _randomizer)
	{
		string result = null;
		if (firstNameListPerFactionPerGender.TryGetValue(_factionAndGenderKey, out var value) && value != null)
		{
			result = _randomizer.PickFrom(value);
			if (_factionAndGenderKey.Contains("scrapper."))
			{
				result = GenerateScrapperName(result, _factionAndGenderKey, _randomizer);
			}
		}
		return result;
	}

	/// <summary>
	/// Uses the male suffix unless the gender text contains lowercase female. Example: Grok with
	/// scrapper.male gives cs.generated.scrapper.firstname.male.grok.
	/// </summary>
	public static string GetScrapperFirstNameTranslationKey(string _name, string _gender)
	{
		string genderSuffix = NAME_TRANSLATION_MALE_SUFFIX;
		if (_gender.Contains("female"))
		{
			genderSuffix = NAME_TRANSLATION_FEMALE_SUFFIX;
		}
		return SCRAPPER_FIRST_NAME_TRANSLATION_PREFFIX + genderSuffix + _name.ToLowerInvariant();
	}

	/// <summary>
	/// Chooses one of two paths from the current game language. RU and ZH ignore the root and use a
	/// translated pre-generated name; other languages change the root letter by letter. The two
	/// paths draw from the randomizer a different number of times.
	/// </summary>
	public static string GenerateScrapperName(string _scrapperRoot, string _scrapperGender, SeededRandomizer _randomizer)
	{
		if (GameConfig.Configuration.CurrentLanguage == SupportedLanguages.RU || GameConfig.Configuration.CurrentLanguage == SupportedLanguages.ZH)
		{
			_scrapperRoot = ((!_scrapperGender.Contains("female")) ? _randomizer.PickFrom(scrapperMaleFirstNamePreGenerated) : _randomizer.PickFrom(scrapperFemaleFirstNamePreGenerated));
			_scrapperRoot = CryingSuns.Tools.Internationalization.i18n.t(GetScrapperFirstNameTranslationKey(_scrapperRoot, _scrapperGender));
		}
		else
		{
			// Worked example for root Bryk with a female key: y becomes one picked vowel, giving
			// Brok; a second vowel is inserted at index 1, giving Barok; a passing last-character
			// test gives Barokk; a passing vowel test doubles the first vowel found, giving
			// Baarokk.
			List<char> vowels = new List<char> { 'a', 'e', 'i', 'o', 'u' };
			// Replace swaps every y for the same vowel, because the vowel is drawn only once.
			_scrapperRoot = _scrapperRoot.Replace('y', _randomizer.PickFrom(vowels));
			if (_scrapperGender.Contains("female"))
			{
				// Only female names get the extra vowel after the first letter, which makes them
				// one letter longer than male names built from the same root.
				_scrapperRoot = _scrapperRoot.Insert(1, _randomizer.PickFrom(vowels).ToString());
			}
			if (_randomizer.TestPercent(SCRAPPER_LAST_CHAR_DOUBLE_PERCENT))
			{
				char lastChar = _scrapperRoot[_scrapperRoot.Length - 1];
				_scrapperRoot += lastChar;
			}
			if (_randomizer.TestPercent(SCRAPPER_VOWEL_DOUBLE_PERCENT))
			{
				// IndexOfAny searches lowercase vowels only. Roots from scrapperFirstNameRoot
				// always have their y turned into one, so a match exists for them.
				int firstVowelIndex = _scrapperRoot.IndexOfAny(vowels.ToArray());
				char firstVowel = _scrapperRoot[firstVowelIndex];
				_scrapperRoot = _scrapperRoot.Insert(firstVowelIndex, firstVowel.ToString());
			}
		}
		return _scrapperRoot;
	}

	/// <summary>
	/// The parameter holds only a faction key, such as housekb. Returns a raw list name, or null
	/// for factions without a surname list.
	/// </summary>
	private static string PickRandomLastNameForNpc(string _factionAndGenderKey, SeededRandomizer _randomizer)
	{
		string result = null;
		if (lastNameListPerFaction.TryGetValue(_factionAndGenderKey, out var value) && value != null)
		{
			result = _randomizer.PickFrom(value);
		}
		return result;
	}

	/// <summary>
	/// Keeps separate shuffled cycles for female and male names, and reshuffles each one when its
	/// cursor is 0. A TestPercent at 0.5 then picks the gender, and only that gender's cursor
	/// advances. ResetNamesGeneration must have run first.
	/// </summary>
	public static string PickRandomCommandoName(SeededRandomizer _randomizer)
	{
		if (commandosFemaleNameIndex == 0)
		{
			shuffledCommandoFemaleNames.EShuffle(_randomizer);
		}
		if (commandosMaleNameIndex == 0)
		{
			shuffledCommandoMaleNames.EShuffle(_randomizer);
		}
		if (_randomizer.TestPercent(0.5f))
		{
			commandosFemaleNameIndex = (commandosFemaleNameIndex + 1) % shuffledCommandoFemaleNames.Count;
			return GetFirstNameTranslation(shuffledCommandoFemaleNames[commandosFemaleNameIndex], PersonGender.Female);
		}
		commandosMaleNameIndex = (commandosMaleNameIndex + 1) % shuffledCommandoMaleNames.Count;
		return GetFirstNameTranslation(shuffledCommandoMaleNames[commandosMaleNameIndex], PersonGender.Male);
	}

	/// <summary>
	/// Dispatches on the POI category. Planets, suns and stations advance their shared cycles,
	/// beacons build an ID and add the system name, and any other category gets the unknown-POI
	/// text.
	/// </summary>
	internal static string GetRandomPOIName(POICategory _category, NavigationSystem _system, SeededRandomizer _randomizer)
	{
		switch (_category)
		{
		case POICategory.Planet:
			return PickRandomPlanetName(_randomizer);
		case POICategory.Sun:
			return PickRandomSystemOrSunName(_randomizer);
		case POICategory.Station:
			return PickRandomStationName(_randomizer);
		case POICategory.Beacon:
			return PickRandomBeaconName(_system, _randomizer);
		default:
			return CryingSuns.Tools.Internationalization.i18n.t("cs.exploration.navigationPanel.poi.unkown");
		}
	}

	public static string GetPlanetSuffixTranslationKey(string _name)
	{
		return "cs.planet.suffix.name." + _name.ToLowerInvariant();
	}

	/// <summary>
	/// Returns an empty string when TestPercent fails, and the planet builder treats empty as no
	/// suffix. When the test passes, the suffix cycle advances; with 14 suffixes, one cycle reads
	/// shuffled indices 1 to 13 and then 0.
	/// </summary>
	private static string PickRandomPlanetSuffix(SeededRandomizer _randomizer)
	{
		string suffixName = string.Empty;
		if (_randomizer.TestPercent(PLANET_SUFFIX_PERCENT))
		{
			if (planetSuffixIndex == 0)
			{
				shuffledPlanetSuffix.EShuffle(_randomizer);
			}
			planetSuffixIndex = (planetSuffixIndex + 1) % shuffledPlanetSuffix.Count;
			suffixName = shuffledPlanetSuffix[planetSuffixIndex];
			suffixName = CryingSuns.Tools.Internationalization.i18n.t(GetPlanetSuffixTranslationKey(shuffledPlanetSuffix[planetSuffixIndex]));
		}
		return suffixName;
	}

	public static string GetStationSuffixTranslationKey(string _stationSuffix)
	{
		return "cs.station.suffix.name." + _stationSuffix.ToLowerInvariant();
	}

	/// <summary>
	/// Same scheme over the 11 station suffixes, so one cycle reads shuffled indices 1 to 10 and
	/// then 0, and a failed test returns an empty string.
	/// </summary>
	private static string PickRandomStationSuffix(SeededRandomizer _randomizer)
	{
		string suffixName = string.Empty;
		if (_randomizer.TestPercent(STATION_SUFFIX_PERCENT))
		{
			if (stationSuffixIndex == 0)
			{
				shuffledStationSuffix.EShuffle(_randomizer);
			}
			stationSuffixIndex = (stationSuffixIndex + 1) % shuffledStationSuffix.Count;
			suffixName = shuffledStationSuffix[stationSuffixIndex];
			suffixName = CryingSuns.Tools.Internationalization.i18n.t(GetStationSuffixTranslationKey(suffixName));
		}
		return suffixName;
	}

	public static string GetStarNameSuffixTranslationKey(string _starNameSuffix)
	{
		return "cs.planet.suffix.name." + _starNameSuffix.ToLowerInvariant();
	}

	/// <summary>
	/// Same cycle scheme over systemsSuffix, with the key built by GetStarNameSuffixTranslationKey.
	/// </summary>
	private static string PickRandomSystemSuffix(SeededRandomizer _randomizer)
	{
		string suffixName = string.Empty;
		if (_randomizer.TestPercent(SYSTEM_SUFFIX_PERCENT))
		{
			if (systemSuffixIndex == 0)
			{
				shuffledSystemSuffix.EShuffle(_randomizer);
			}
			systemSuffixIndex = (systemSuffixIndex + 1) % shuffledSystemSuffix.Count;
			suffixName = shuffledSystemSuffix[systemSuffixIndex];
			suffixName = CryingSuns.Tools.Internationalization.i18n.t(GetStarNameSuffixTranslationKey(suffixName));
		}
		return suffixName;
	}

	public static string GetStarNamePreffixTranslationKey(string _starNamePreffix)
	{
		return "cs.star.preffix.name." + _starNamePreffix.ToLowerInvariant();
	}

	/// <summary>
	/// Same cycle scheme over systemsPrefix, with the key built under the cs.star.preffix.name.
	/// prefix.
	/// </summary>
	private static string PickRandomSystemPreffix(SeededRandomizer _randomizer)
	{
		string prefixName = string.Empty;
		if (_randomizer.TestPercent(SYSTEM_PREFIX_PERCENT))
		{
			if (systemPrefixIndex == 0)
			{
				shuffledSystemPrefix.EShuffle(_randomizer);
			}
			systemPrefixIndex = (systemPrefixIndex + 1) % shuffledSystemPrefix.Count;
			prefixName = shuffledSystemPrefix[systemPrefixIndex];
			prefixName = CryingSuns.Tools.Internationalization.i18n.t(GetStarNamePreffixTranslationKey(prefixName));
		}
		return prefixName;
	}

	/// <summary>
	/// Builds an ID of two uppercase letters counted from ASCII 65 (A), a dash and a number from
	/// Range(1, 500), such as KQ-137. It then puts that ID and the system's name into the beacon
	/// template. The number is drawn before the letters.
	/// </summary>
	private static string PickRandomBeaconName(NavigationSystem _system, SeededRandomizer _randomizer)
	{
		string number = _randomizer.Range(1, 500).ToString();
		string firstLetter = ((char)(65 + _randomizer.Range(0, 25))).ToString();
		string secondLetter = ((char)(65 + _randomizer.Range(0, 25))).ToString();
		string beaconId = firstLetter + secondLetter + "-" + number;
		return CryingSuns.Tools.Internationalization.i18n.t("cs.exploration.navigation.poi.name.beacon", "ID", beaconId, "STAR_NAME", _system.Name);
	}

	public static string GetPlanetNameTranslationKey(string _name)
	{
		return "cs.planet.name." + _name.ToLowerInvariant();
	}

	/// <summary>
	/// Advances the shuffled planet cycle and translates the name read, then may add a suffix. The
	/// base name is drawn before the suffix test, so the suffix decision never changes which name
	/// is chosen.
	/// </summary>
	private static string PickRandomPlanetName(SeededRandomizer _randomizer)
	{
		if (planetNameIndex == 0)
		{
			shuffledPlanetNames.EShuffle(_randomizer);
		}
		planetNameIndex = (planetNameIndex + 1) % shuffledPlanetNames.Count;
		string planetName = shuffledPlanetNames[planetNameIndex];
		planetName = CryingSuns.Tools.Internationalization.i18n.t(GetPlanetNameTranslationKey(planetName));
		string suffixName = PickRandomPlanetSuffix(_randomizer);
		// A non-empty suffix selects the with.suffix template, which takes PLANETNAME and
		// PLANETSUFFIX.
		return ((!(suffixName == string.Empty)) ? CryingSuns.Tools.Internationalization.i18n.t("cs.generated.planet.name.with.suffix", "PLANETNAME", planetName, "PLANETSUFFIX", suffixName) : planetName);
	}

	public static string GetStarNameTranslationKey(string _starName)
	{
		return "cs.star.name." + _starName.ToLowerInvariant();
	}

	/// <summary>
	/// Advances the shuffled system cycle, then tests the suffix before the prefix, so each affix
	/// gets its own draw in that order.
	/// </summary>
	private static string PickRandomSystemOrSunName(SeededRandomizer _randomizer)
	{
		if (systemNameIndex == 0)
		{
			shuffledSystemNames.EShuffle(_randomizer);
		}
		systemNameIndex = (systemNameIndex + 1) % shuffledSystemNames.Count;
		string starName = shuffledSystemNames[systemNameIndex];
		starName = CryingSuns.Tools.Internationalization.i18n.t(GetStarNameTranslationKey(starName));
		string suffixName = PickRandomSystemSuffix(_randomizer);
		string prefixName = PickRandomSystemPreffix(_randomizer);
		// No affix returns the bare star name. A prefix alone uses
		// cs.generated.star.name.with.preffix, and a suffix alone uses with.suffix. Both together
		// use with.preffix.and.suffix, with STARNAME, STARPREFFIX and STARSUFFIX passed as needed.
		return ((!(suffixName == string.Empty) || !(prefixName == string.Empty)) ? ((!(suffixName == string.Empty) || !(prefixName != string.Empty)) ? ((suffixName == string.Empty || !(prefixName == string.Empty)) ? CryingSuns.Tools.Internationalization.i18n.t("cs.generated.star.name.with.preffix.and.suffix", "STARNAME", starName, "STARPREFFIX", prefixName, "STARSUFFIX", suffixName) : CryingSuns.Tools.Internationalization.i18n.t("cs.generated.star.name.with.suffix", "STARNAME", starName, "STARSUFFIX", suffixName)) : CryingSuns.Tools.Internationalization.i18n.t("cs.generated.star.name.with.preffix", "STARNAME", starName, "STARPREFFIX", prefixName)) : starName);
	}

	public static string GetStationNameTranslationKey(string _stationName)
	{
		return "cs.station.name." + _stationName.ToLowerInvariant();
	}

	/// <summary>
	/// Same cycle as planet names, applied to station names and station suffixes.
	/// </summary>
	private static string PickRandomStationName(SeededRandomizer _randomizer)
	{
		if (stationNameIndex == 0)
		{
			shuffledStationNames.EShuffle(_randomizer);
		}
		stationNameIndex = (stationNameIndex + 1) % shuffledStationNames.Count;
		string stationName = shuffledStationNames[stationNameIndex];
		stationName = CryingSuns.Tools.Internationalization.i18n.t(GetStationNameTranslationKey(stationName));
		string suffixName = PickRandomStationSuffix(_randomizer);
		return ((!(suffixName == string.Empty)) ? CryingSuns.Tools.Internationalization.i18n.t("cs.generated.station.name.with.suffix", "STATIONNAME", stationName, "STATIONSUFFIX", suffixName) : stationName);
	}
}
