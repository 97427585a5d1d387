/*
 * Builds, through Make, the prefabs the game looks up. Register makes the assets loaded by path
 * with Asset, which names each root after the path's last segment and registers it with Host.
 * FillPools makes the pooled prefabs and hands each to one of ObjectManager's pools. Every prefab
 * is a Make.Root, so Make.Serialize later fills its null strings, arrays and lists. Make.Add
 * creates the serialized children, and its name and count pairs size arrays by field name at every
 * depth. The code after each call reparents those children, adds components Make does not create,
 * and wires controls through Make.On.
 */
using System;
using System.Reflection;
using TMPro;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.Example
{
	// The prefabs the game loads by path (Resources) and the ones its pools spawn by name.
	public static class Prefabs
	{
		/// <summary>
		/// Asset keeps only the text after the last '/' as the root's name, so SUB_PANELS +
		/// "PlanetInfo" gives a root named PlanetInfo that is registered under the full path.
		/// </summary>
		public const string SUB_PANELS = "UIPrefabs/UIStatePanels/SubPanels/";
		/// <summary>
		/// Side length of each terrain in world units; it becomes the X and Z scale of the terrains
		/// made in Register.
		/// </summary>
		public const float TERRAIN_SIZE = 120f;
		/// <summary>
		/// Distance along the main camera's view at which PlanetSystem places the system's root.
		/// </summary>
		public const float PLANET_SYSTEM_DISTANCE = 60f;

		public static void Register()
		{
			// The count pair gives Playfield three terrain children, Terrains0 to Terrains2. Each
			// gets a renderer and two colliders, is placed half a unit down, is scaled 120 by 1 by
			// 120 and is left inactive.
			Playfield playfield = Make.Add<Playfield>(Asset("Playfield", false), "Terrains", 3);
			foreach (GameObject terrain in playfield.Terrains)
			{
				terrain.AddComponent<MeshRenderer>();
				terrain.AddComponent<MeshCollider>();
				terrain.AddComponent<BoxCollider>();
				terrain.transform.localPosition = new Vector3(0f, -0.5f, 0f);
				terrain.transform.localScale = new Vector3(TERRAIN_SIZE, 1f, TERRAIN_SIZE);
				terrain.SetActive(false);
			}
			// "Player" has no '/', so LastIndexOf gives -1 and the whole path becomes the name.
			// These assets get their component through AddComponent, so none of their fields are
			// filled here.
			Asset("Player", false).AddComponent<Player>();
			Asset("Playfield/Data/NodeData_Base", false).AddComponent<NodeData>();
			Asset("Playfield/Data/NodeData_Barrier", false).AddComponent<NodeData>();
			Asset("Playfield/Data/PlayerData", false).AddComponent<PlayerData>();
			Ai("Aggressive", 0.2f, 0.4f, 0.2f, 0.5f);
			Ai("Balanced", 0.3f, 0.6f, 0.3f, 0.5f);
			Ai("Defensive", 0.4f, 0.8f, 0.5f, 0.3f);
			PlanetSystem();

			// Stars gets five children. The CanvasGroup is added after Make.Add, because Make
			// never adds components to the object it fills.
			Make.Add<PlanetInfo>(Asset(SUB_PANELS + "PlanetInfo", true), "Stars", 5).gameObject.AddComponent<CanvasGroup>();
			Make.Add<UnlockedPanel>(Asset(SUB_PANELS + "UnlockedPanel", true)).gameObject.AddComponent<CanvasGroup>();
			GearSelection();
			GalaxyItem();

			GearRequesterPanel requester = Make.Add<GearRequesterPanel>(Asset(SUB_PANELS + "GearRequesterPanel", true));
			requester.gameObject.AddComponent<CanvasGroup>();
			// Continue is a fresh button, while Back and GetMoreGear reuse the objects Make.Add
			// made for those fields and become buttons through Control. Each passes its panel
			// constant as a string, the static argument that Call hands to OnButton.
			Make.Button(requester.transform, "Continue", requester, "OnButton", GearRequesterPanel.CONTINUE_BUTTON.ToString());
			Make.On(Make.Control<Button>(requester.BackButton.transform), requester, "OnButton", GearRequesterPanel.BACK_BUTTON.ToString());
			Make.On(Make.Control<Button>(requester.GetMoreGear.transform), requester, "OnButton", GearRequesterPanel.GETMOREGEAR_BUTTON.ToString());

			YesNoRequesterPanel yesNo = Make.Add<YesNoRequesterPanel>(Asset(SUB_PANELS + "YesNoRequesterPanel", true));
			yesNo.gameObject.AddComponent<CanvasGroup>();
			Make.Button(yesNo.transform, "Yes", yesNo, "OnButton", "YES");
			Make.Button(yesNo.transform, "No", yesNo, "OnButton", "NO");

			// The two reward panels differ only in their number of gear slots, 4 or 12.
			GearReward(SUB_PANELS + "ShopGearRewardSmall", 4);
			GearReward(SUB_PANELS + "ShopGearRewardBig", 12);
		}

		// the pools' prefabs, each known by its name
		public static void FillPools(ObjectManager _objects)
		{
			// Each pool prefab's root name is the name its pool knows it by. City, Barrier and
			// Base all go to the node pool.
			GameObject city = Make.Root("City");
			city.AddComponent<SphereCollider>().radius = NodeConnectionHandler.CITY_RADIUS;
			// NodeUI given 0 leaves that single field unset, so the city gets no UI child; a
			// NodeUI is made separately as the CityUI prefab. ExplosionLightnings gets three
			// children.
			City node = Make.Add<City>(city, "ExplosionLightnings", 3, "NodeUI", 0);
			// CityVisuals and its NeutralStateObject come from the recursive fill in Make.Add; the
			// crack controller is added and filled on that nested object.
			Make.Add<NeutralNodeCrackAnimationController>(node.CityVisuals.NeutralStateObject);
			Make.Go(node.ExplosionEffect.Explosion.transform, "Flash", typeof(DisableAfterRender));
			_objects.NodePool.AddPrefab(city);

			GameObject barrier = Make.Root("Barrier");
			barrier.AddComponent<SphereCollider>().radius = NodeConnectionHandler.BARRIER_RADIUS;
			Make.Add<Barrier>(barrier, "NodeUI", 0);
			Make.Add<BarrierAnimationController>(Make.Go(barrier.transform, "Animation"));
			_objects.NodePool.AddPrefab(barrier);

			GameObject cityBase = Make.Root("Base");
			cityBase.AddComponent<Animator>();
			// The two wings are moved under a new node_rotation child, and the four upgrades get
			// renderers and go under AllUpgrades.
			NodeAnimationController animation = Make.Add<NodeAnimationController>(cityBase, "NodeWings", 2);
			animation.LandingDuration = 2f;
			animation.FlyToDuration = 2f;
			animation.Thrusters.AddComponent<ParticleSystem>();
			Make.Move(Make.Go(cityBase.transform, "node_rotation").transform, animation.NodeWings);
			foreach (GameObject upgrade in new[] { animation.AttackUpgrade, animation.ProductionUpgrade, animation.ShieldUpgrade, animation.StorageUpgrade })
			{
				upgrade.AddComponent<MeshRenderer>();
				upgrade.transform.SetParent(animation.AllUpgrades.transform, false);
			}
			_objects.NodePool.AddPrefab(cityBase);

			GameObject cityUi = Make.Root("CityUI");
			// The RectTransform is added before Make.Add, so every child Make creates under this
			// root gets a RectTransform as well.
			cityUi.AddComponent<RectTransform>();
			cityUi.AddComponent<Billboard>();
			NodeUI ui = Make.Add<NodeUI>(cityUi, "Portions", 4);
			ui.PieChartObject.AddComponent<CanvasGroup>();
			ui.SelectionConnect.AddComponent<Image>();
			ui.InfoLabel.gameObject.AddComponent<CanvasGroup>();
			ui.BarrierProgress.gameObject.AddComponent<CanvasGroup>();
			Make.Move(ui.PieChartObject.transform, ui.Portions);
			Make.Move(ui.InfoLabel, ui.Label);
			Make.Move(ui.Card.transform, ui.CardIcon, ui.CardFrame, ui.CardFill);
			Make.Move(ui.BarrierProgress.transform, ui.BarrierProgressImage);
			_objects.UIPool.AddPrefab(cityUi);

			GameObject virus = Make.Root("Virus");
			virus.AddComponent<MeshRenderer>();
			// The virus component is added directly, without Make.Add, so none of its serialized
			// fields get children.
			virus.AddComponent<Virus>();
			_objects.VirusPool.AddPrefab(virus);

			GameObject connection = Make.Root("Connection");
			Make.Add<Connection>(connection);
			Make.Add<LightningEffect>(connection);
			_objects.ConnectionPool.AddPrefab(connection);

			GameObject line = Make.Root("LineData");
			Make.Add<LineData>(line);
			_objects.LineDataPool.AddPrefab(line);
		}

		/// <summary>
		/// Examples: "Playfield/Data/PlayerData" gives a root named PlayerData. UI assets get their
		/// RectTransform here, before any Make.Add, so the children made under them are
		/// RectTransforms too.
		/// </summary>
		private static GameObject Asset(string _path, bool _ui)
		{
			GameObject go = Make.Root(_path.Substring(_path.LastIndexOf('/') + 1));
			if (_ui)
			{
				go.AddComponent<RectTransform>();
			}
			Host.RegisterPrefab(_path, go);
			return go;
		}

		// the three AI prefabs differ only in their control data
		private static void Ai(string _kind, float _attackNeutral, float _attackPlayer, float _keepPower, float _upgrade)
		{
			// The path ends in PlayerAi plus the kind, e.g. PlayerAiBalanced. The thresholds go
			// into the AiControlData reached through AiData.
			AiControlData data = Make.Add<PlayerAi>(Asset("Playfield/Data/PlayerAi" + _kind, false)).AiData;
			data.AttackNeutralThreshold = _attackNeutral;
			data.AttackPlayerThreshold = _attackPlayer;
			data.KeepPowerThreshold = _keepPower;
			data.UpgradeThreshold = _upgrade;
			// The kind picks the targets. Aggressive prefers the most valuable neutral and the
			// weakest enemy, Balanced the nearest neutral and the weakest enemy, and Defensive the
			// nearest of both.
			data.PreferredNeutral = _kind == "Aggressive" ? AiControlData.PreferredNeutralEnum.MOSTVALUEABLE : AiControlData.PreferredNeutralEnum.NEAREST;
			data.PreferredEnemy = _kind == "Defensive" ? AiControlData.PreferredEnemyEnum.NEAREST : AiControlData.PreferredEnemyEnum.WEAKEST;
		}

		// a planet system in front of the main camera, which it is put beside (under the camera's parent)
		private static void PlanetSystem()
		{
			// Make passes the same count pairs down when it fills the components it creates. So
			// each of the five PlanetVisual children also gets four PlanetModels and five Stars.
			PlanetSystemVisuals system = Make.Add<PlanetSystemVisuals>(Asset("UI/PlanetSystem", false), "Planets", 5, "PlanetModels", 4, "Stars", 5, "PlanetMaterials", 5);
			system.OrbitRadius = 15f;
			system.OrbitWidth = 2f;
			system.CircleSegements = 64;
			system.SunLightColors = new[] { Color.yellow, new Color(1f, 0.5f, 0.2f), new Color(0.6f, 0.8f, 1f), Color.red };
			// The camera sits at (0, 100, 0) and is turned 90° about X, so forward becomes (0, -1,
			// 0). The root therefore lands at (0, 100 - 60, 0) = (0, 40, 0), straight below the
			// camera.
			system.SystemRoot.localPosition = Scene.CAMERA_POSITION + Quaternion.Euler(Scene.CAMERA_ROTATION) * Vector3.forward * PLANET_SYSTEM_DISTANCE;
			// Everything ends up under SystemRoot, so moving that one transform carries the whole
			// system.
			Make.Move(system.SystemRoot, system.PlanetsRoot, system.Sun, system.SunGlowObjects_A, system.SunGlowObjects_B);
			Make.Move(system.PlanetsRoot, system.Planets);
			system.Sun.gameObject.AddComponent<MeshRenderer>();
			system.SunGlowObjects_A.gameObject.AddComponent<MeshRenderer>();
			system.SunGlowObjects_B.gameObject.AddComponent<MeshRenderer>();
			Make.Go(system.Sun, "Light", typeof(Light));
			foreach (PlanetVisual planet in system.Planets)
			{
				planet.gameObject.AddComponent<SphereCollider>();
				planet.Selected.AddComponent<Image>();
				planet.Selected.SetActive(false);
				planet.Lock.AddComponent<CanvasGroup>();
				Make.Move(planet.StarContainer.transform, planet.Stars);
				Make.Move(planet.PlanetRoot, planet.PlanetModels);
			}
		}

		private static void GearSelection()
		{
			// One category per non-empty line of the category data: three lines plus a trailing
			// newline give 3. The category arrays are sized to this count and the rarity arrays to
			// the number of rarities.
			int categories = Resources.Load<TextAsset>("Data/GearCategoryData").text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
			int rarities = GachaManager.NUM_RARITIES;
			GearSelectionPanel panel = Make.Add<GearSelectionPanel>(Asset(SUB_PANELS + "GearSelectionPanel", true), "GearCategories", categories,
				"CategoryLocks", categories, "GearCatergoryIcon", categories, "GearCategoryCounter", categories, "GearRarities", rarities, "GearIcon", rarities,
				"GearIconRarity", rarities, "GearRarityCounterBG", rarities, "GearRaritySelection", rarities, "GearRarityCounter", rarities);
			panel.gameObject.AddComponent<CanvasGroup>();
			// Two groups on one panel. The category group keeps one toggle on, while
			// allowSwitchOff lets every rarity toggle be off.
			ToggleGroup categoryGroup = panel.gameObject.AddComponent<ToggleGroup>();
			ToggleGroup rarityGroup = panel.gameObject.AddComponent<ToggleGroup>();
			rarityGroup.allowSwitchOff = true;
			for (int i = 0; i < categories; i++)
			{
				GameObject category = panel.GearCategories[i];
				category.AddComponent<CanvasGroup>();
				// The new IconWobble's private m_wobbleDuration is set to half a second by
				// reflection.
				typeof(IconWobble).GetField("m_wobbleDuration", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(category.AddComponent<IconWobble>(), 0.5f);
				panel.CategoryLocks[i].AddComponent<CanvasGroup>();
				Make.Move(category.transform, panel.CategoryLocks[i], panel.GearCatergoryIcon[i], panel.GearCategoryCounter[i]);
				Toggle toggle = Make.Control<Toggle>(category.transform);
				// Control turns every toggle off, so only the first category is switched back on,
				// and this happens before the toggle joins its group.
				toggle.isOn = i == 0;
				toggle.group = categoryGroup;
				Make.On(toggle, panel, "OnChangeCategory", i.ToString());
			}
			for (int i = 0; i < rarities; i++)
			{
				GameObject rarity = panel.GearRarities[i];
				Make.Move(rarity.transform, panel.GearIcon[i], panel.GearIconRarity[i], panel.GearRarityCounterBG[i], panel.GearRaritySelection[i], panel.GearRarityCounter[i]);
				Toggle toggle = Make.Control<Toggle>(rarity.transform);
				toggle.group = rarityGroup;
				Make.On(toggle, panel, "OnChangeRarity", i.ToString());
			}
			Make.Button(panel.transform, "Shop", panel, "OnOpenShop");
		}

		private static void GalaxyItem()
		{
			// Each of the four buttons gets its lock, marker and icon moved under it, and passes
			// its index to OnButtonPressed. The markers start hidden.
			GalaxySelectionItem item = Make.Add<GalaxySelectionItem>(Asset(SUB_PANELS + "GalaxyItem", true), "Buttons", 4, "Lock", 4, "Marker", 4, "Icon", 4);
			for (int i = 0; i < item.Buttons.Length; i++)
			{
				item.Lock[i].AddComponent<CanvasGroup>();
				item.Marker[i].SetActive(false);
				Make.Move(item.Buttons[i].transform, item.Lock[i], item.Marker[i], item.Icon[i]);
				Make.On(item.Buttons[i], item, "OnButtonPressed", i.ToString());
			}
		}

		/// <summary>
		/// Builds PanelSize gear slots under Gear, e.g. gear_0 to gear_3 for the small panel. Each
		/// slot has its images, a counter and a toggle that passes its index to OnGearInfo.
		/// </summary>
		private static void GearReward(string _path, int _size)
		{
			ShopGearReward reward = Make.Add<ShopGearReward>(Asset(_path, true));
			reward.gameObject.AddComponent<CanvasGroup>();
			reward.PanelSize = _size;
			for (int i = 0; i < _size; i++)
			{
				GameObject gear = Make.Go(reward.Gear.transform, "gear_" + i);
				Make.Go(gear.transform, "GearIcon", typeof(Image));
				Make.Go(gear.transform, "GearIconRarity_BG", typeof(Image));
				Make.Go(gear.transform, "GearIconRarityColor", typeof(Image));
				Make.Go(gear.transform, "Gear_Icon_counter", typeof(TextMeshProUGUI));
				Make.On(Make.Control<Toggle>(gear.transform), reward, "OnGearInfo", i.ToString());
			}
			Make.On(reward.OkButton, reward, "OnOkButton");
		}
	}
}
