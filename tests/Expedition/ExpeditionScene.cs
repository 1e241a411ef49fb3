using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CryingSuns.Expedition;
using CryingSuns.Tools;
using CryingSuns.UI;
using CryingSuns.UITools;
using LineWorks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static CryingSuns.Tests.NewGame.Scenes;

namespace CryingSuns.Tests.Expedition
{
	// The Expedition scene as its Unity scene holds it (Unity's part), built when the system view's FSM loads it once Register()
	// was called: the scene's controller with its FSM listener and view (the officer choice screen, the map, the path and the
	// ground, the landing point, the transmission module, the team's vitals, the railroad of situations, the collected rewards,
	// the artefact's mini scene), each serialized reference an object of its own (Wire) or the game's prefab. The command
	// center's scene it reads is the whole one (CommandCenterScene.Register).
	public static class ExpeditionScene
	{
		public static void Register()
		{
			// Assigning by the scene's name replaces any builder registered before for it.
			Engine.SceneBuilders[SceneName.Expedition.ToString()] = Build;
		}

		public static void Leave()
		{
			// Without this, a later test of the collection loading the scene would still get it
			// built.
			Engine.SceneBuilders.Remove(SceneName.Expedition.ToString());
		}

		/// <summary>
		/// This searches the whole world: it is null until the scene is built, and returns any
		/// controller left over.
		/// </summary>
		public static ExpeditionSceneController Controller => UnityEngine.Object.FindObjectOfType<ExpeditionSceneController>();

		private static void Build(Scene _scene)
		{
			GameObject root = new GameObject("Expedition");
			// The root stays inactive while it is built, so the components' Awake and OnEnable
			// wait until every reference below is set.
			root.SetActive(false);
			root.AddComponent<RectTransform>();
			// Launch and PlayUntilEnd reach the scene's FSM through the controller's parent, this
			// root.
			root.AddComponent<PlayMakerFSM>();
			ExpeditionSceneFsmListener listener = root.AddComponent<ExpeditionSceneFsmListener>();
			ExpeditionSceneController controller = Ui<ExpeditionSceneController>("ExpeditionSceneController", root.transform);
			Engine.SetSerialized(listener, "expeditionSceneController", controller);
			// Depth 5: the controller and four further levels of the objects Wire makes get their
			// references.
			Wire(controller, 5);
			// the brief of the first expedition
			Engine.SetSerialized(controller, "briefDialogId", "expedition-brief_localizer");
			ExpeditionSceneView view = Find<ExpeditionSceneView>(controller, "expeditionSceneView");
			// the landing point on the map, shown by its animator
			GameObject landing = Ui<RectTransform>("LandingPoint", view.transform).gameObject;
			landing.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/LandingPoint");
			view.landingPoint = landing.AddComponent<AnimatedDisplayable>();
			// what the scene's objects hold beside the component their field names
			foreach (string group in new[] { "selectedCommandoIndicatorUI", "selectedOfficerIndicatorUI", "heroIndicatorViz", "hoveredOfficerIndicatorUI", "speedUpHolder", "expeditionCollectedReward" })
			{
				// Add reaches every object of that name, inactive ones too, at any depth under the
				// controller.
				Add<UIGroupManager>(controller, group);
			}
			foreach (string group in new[] { "expeditionCentralPOI", "gaugeFiller", "otherSkills" })
			{
				Add<CanvasGroup>(controller, group);
			}
			Add<Image>(controller, "destItemToFollow");
			// the choice screen's buttons: scan the planet, launch the expedition, quit
			ExpeditionOfficerChoiceScreen choice = Find<ExpeditionOfficerChoiceScreen>(controller, "officerChoicePanel");
			foreach (string button in new[] { "scanButton", "launchExpeditionButton", "quitButton" })
			{
				Add<GenericButton>(choice, button);
				Add<Image>(choice, button);
			}
			// the scan's durations, twice the later expeditions' (ExpeditionOfficerChoiceScreen.Init)
			Engine.SetSerialized(choice, "scanningDuration", 2.2f);
			Engine.SetSerialized(choice, "mapAppearingDuration", 1.8f);
			Find<GenericButton>(choice, "scanButton").onClick.AddListener(choice.OnScanButtonClicked);
			Find<GenericButton>(choice, "launchExpeditionButton").onClick.AddListener(choice.StartExpeditionButtonClick);
			Find<GenericButton>(choice, "quitButton").onClick.AddListener(choice.AbortExpedition);
			// the scan's lists of modifiers, two artefacts and two predicaments, each line faded in, and the texts shown if none
			ExpeditionModifierListViz modifiers = Find<ExpeditionModifierListViz>(choice, "expeditionModifierListViz");
			foreach (string list in new[] { "artefactModifierTexts", "predicamentModifierTexts" })
			{
				List<TMP_Text> texts = new List<TMP_Text>();
				// Two lines per list: two artefacts and two predicaments.
				for (int i = 0; i < 2; i++)
				{
					texts.Add(Ui<TextMeshProUGUI>("Text", Ui<CanvasGroup>(list + i, modifiers.transform).transform));
				}
				Engine.SetSerialized(modifiers, list, texts);
			}
			Add<CanvasGroup>(modifiers, "noArtefactText");
			Add<CanvasGroup>(modifiers, "noPredicamentText");
			Ui<ParticleSystem>("Particles", Find<ExpeditionCentralPOI>(controller, "expeditionCentralPOI").transform);
			// the team's vitals: the officer's and each commando's, from the game's prefab
			TeamVitalsController vitals = Find<TeamVitalsController>(controller, "teamVitalsController");
			Engine.SetSerialized(vitals, "oneDamageDuration", 0.5f);
			Engine.SetSerialized(vitals, "commandoVitalPrefab", Resources.Load<CommandoVitalViz>("Prefabs/CommandoVital"));
			Engine.SetSerialized(vitals, "heroVitalPrefab", Resources.Load<CommandoVitalViz>("Prefabs/CommandoVital"));
			// the prefabs the scene's views make their items from: the situation's view, the path's dashes, the railroad's situations
			view.expeditionSituationVizPrefab = Resources.Load<ExpeditionSituationViz>("Prefabs/ExpeditionSituationViz");
			Engine.SetSerialized(view.expeditionPathViz, "dashPrefab", Resources.Load<RectTransform>("Prefabs/ExpeditionPathDash"));
			Engine.SetSerialized(Find<ExpeditionSituationRailroad>(controller, "expeditionSituationRailroad"), "expeditionSituationRailroadItem",
				Resources.Load<ExpeditionSituationRailroadItem>("Prefabs/ExpeditionSituationRailroadItem"));
			// the mini scene of an artefact's situation, played by its animator
			GameObject saynete = Ui<RectTransform>("Saynete", view.sayneteHolder.transform).gameObject;
			saynete.AddComponent<Animator>();
			Engine.SetSerialized(saynete.AddComponent<SayneteViz>(), "eligibleSayneteTypes", new[] { SayneteType.ArtefactCryopod });
			BuildTransmission(view.TransmissionModuleUI);
			// the ground's displacement map, from which the path is drawn: a blank placeholder
			Texture2D displacement = new Texture2D(8, 8, TextureFormat.RGBA32, true);
			// 64 pixels fill the 8×8 texture, each one mid-grey, so the ground has no relief.
			displacement.SetPixels32(Enumerable.Repeat(new Color32(128, 128, 128, 255), 64).ToArray());
			Find<ExpeditionGround>(controller, "expeditionGround").GroundRenderer.sharedMaterial.SetTexture("_DispTex", displacement);
			// the path's canvas draws the path, its first graphic
			ExpeditionPathViz path = Find<ExpeditionPathViz>(controller, "expeditionPathViz");
			// true lets the search reach a canvas on an inactive object.
			path.GetComponentInChildren<LW_Canvas>(true).graphic.Add(ScriptableObject.CreateInstance<LW_Path2D>());
			root.SetActive(true);
		}

		// The transmission module: the officer's vital (the game's prefab) and its buttons' zone: continue, the retreat's button in
		// its holder, the retreat's two choices and cancel in theirs.
		private static void BuildTransmission(TransmissionModuleUI _transmission)
		{
			Engine.SetSerialized(_transmission, "heroVitalPrefab", Resources.Load<CommandoVitalViz>("Prefabs/CommandoVital"));
			Transform zone = Find<UIGroupManager>(_transmission, "buttonZone").transform;
			Button("ContinueButton", zone).onClick.AddListener(_transmission.ContinueButtonClick);
			Transform retreat = Find<RectTransform>(_transmission, "retreatButtonsHolder");
			// false keeps the holder's local layout under its new parent.
			retreat.SetParent(zone, false);
			Transform retreatButton = Find<UIGroupManager>(_transmission, "retreatButton").transform;
			retreatButton.SetParent(retreat, false);
			Button("Button", retreatButton).onClick.AddListener(_transmission.RetreatButtonClick);
			Transform choices = Find<RectTransform>(_transmission, "retreatChoiceButtonsHolder");
			choices.SetParent(zone, false);
			Button("WithoutScrap", choices).onClick.AddListener(_transmission.OnRetreatWithoutScrapClicked);
			Button("WithoutInjured", choices).onClick.AddListener(_transmission.OnRetreatWithoutInjuredClicked);
			Button("Cancel", choices).onClick.AddListener(_transmission.OnRetreatCanceled);
			// (the commandos saved, a line of the retreat's details, hidden when none is)
			Find<TextMeshProUGUI>(_transmission, "leaveTheCommandosDetailsSavedText").transform.SetParent(Ui<RectTransform>("SavedLine", choices), false);
		}

		private static GenericButton Button(string _name, Transform _parent)
		{
			GenericButton button = Ui<GenericButton>(_name, _parent);
			button.gameObject.AddComponent<Image>();
			return button;
		}

		// Adds the component to each object of that name in the scene.
		private static void Add<T>(Component _root, string _name) where T : Component
		{
			foreach (Transform named in Array.FindAll(_root.GetComponentsInChildren<Transform>(true), _found => _found.name == _name))
			{
				// Never a second component of a type already there.
				if (named.GetComponent<T>() == null)
				{
					named.gameObject.AddComponent<T>();
				}
			}
		}

		// The scene's parts that several of its objects hold: one object each.
		private static readonly Type[] Shared = { typeof(ExpeditionGround), typeof(ExpeditionPathViz), typeof(TeamVitalsController), typeof(TransmissionModuleUI), typeof(ExpeditionSceneView) };

		// The fields the scene leaves empty: the situation's view, made from its prefab when first needed; the railroad's item, a prefab.
		private static readonly string[] Unset = { "situationViz", "expeditionSituationRailroadItem" };

		// Each serialized reference of the component not set yet gets an object of its own under it holding what the field
		// names (a list or an array, empty), as the scene's objects wired in the editor; _depth levels of these objects are
		// wired so. A renderer gets a blank material (missing art).
		private static void Wire(Component _component, int _depth)
		{
			// DeclaredOnly with the walk up the base types visits each field once, stopping before
			// MonoBehaviour's own.
			for (Type type = _component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Skipped: private fields that are not serialized, references already set
					// (Unity's null test, so a destroyed object counts as unset), prefab fields
					// set by Build, and the Unset names.
					if ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.GetValue(_component) as UnityEngine.Object != null
						|| field.Name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) || Array.IndexOf(Unset, field.Name) >= 0)
					{
						continue;
					}
					// Only a null collection is replaced; a list already made keeps its content.
					if (field.GetValue(_component) == null && (field.FieldType.IsArray || field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
					{
						field.SetValue(_component, field.FieldType.IsArray ? Array.CreateInstance(field.FieldType.GetElementType(), 0) : Activator.CreateInstance(field.FieldType));
					}
					else if (field.FieldType == typeof(GameObject))
					{
						field.SetValue(_component, Ui<RectTransform>(field.Name, _component.transform).gameObject);
					}
					else if (typeof(Component).IsAssignableFrom(field.FieldType))
					{
						// TMP_Text is abstract and cannot be added, so its concrete UI text is
						// used. Other abstract types are left unset.
						Type kind = field.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : field.FieldType;
						if (kind.IsAbstract)
						{
							continue;
						}
						// The search starts at the root, so a part made under another branch is
						// found. Only an exact type matches, never a subclass.
						Component shared = Array.Find(_component.transform.root.GetComponentsInChildren<MonoBehaviour>(true), _found => _found.GetType() == kind);
						// Only the Shared types are reused; any other type gets an object of its
						// own even when one exists.
						if (shared != null && Array.IndexOf(Shared, kind) >= 0)
						{
							field.SetValue(_component, shared);
							continue;
						}
						GameObject holder = Ui<RectTransform>(field.Name, _component.transform).gameObject;
						// The holder already has a RectTransform, so a Transform or RectTransform
						// field takes that one instead of adding a second.
						Component child = holder.GetComponent(kind) ?? holder.AddComponent(kind);
						field.SetValue(_component, child);
						if (child is Renderer renderer)
						{
							renderer.sharedMaterial = new Material(Shader.Find("Blank"));
						}
						// Each level spends one of the depth: at depth 1, only the component's own
						// fields are wired.
						if (_depth > 1 && child is MonoBehaviour)
						{
							Wire(child, _depth - 1);
						}
					}
				}
			}
		}
	}
}
