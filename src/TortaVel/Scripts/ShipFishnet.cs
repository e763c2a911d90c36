/*
 * Runs a ship-mounted fishnet that burns bait while the ship sails, adds to a fish count, and
 * moves fish into the ship's chest when a player uses it. Fuel, fish count, accumulated time, the
 * per-fish timer and the last tick time are all kept in the ship's networked ZDO. Awake binds to
 * the ship's ZNetView, chest and piece, registers the extract and add-bait RPCs, and schedules
 * UpdateFishnet every second. On the owner, UpdateFishnet refreshes the visuals and turns elapsed
 * real time into one-second steps. Each step drains bait and advances a timer that adds one fish
 * when it reaches m_secPerUnit minus a speed, biome and daylight modifier.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace TortaVel;

public class ShipFishnet : MonoBehaviour, Hoverable, Interactable {
	public string m_name = "";

	/// <summary>
	/// CheckBiome ANDs this mask with the biome at the net's position; any overlap shortens the
	/// time per fish by 20 seconds.
	/// </summary>
	[BitMask(typeof(Heightmap.Biome))] public Heightmap.Biome m_biome = Heightmap.Biome.Ocean;

	/// <summary>
	/// Base seconds per fish before timeModifer; it also sets bait drain, which ignores the
	/// modifier.
	/// </summary>
	public float m_secPerUnit = 120f;
	public int m_maxFish = 25;
	public int m_maxBait = 25;
	/// <summary>
	/// With the defaults, bait drains at 2 / 120 per simulated second, so one bait lasts 60 seconds
	/// of sailing.
	/// </summary>
	public int m_baitPerProduct = 2;

	public List<ItemDrop> m_fishes = new();

	public GameObject m_enabled;
	public GameObject m_disabled;

	public GameObject m_full;
	public GameObject m_fueled;
	public EffectList m_spawnEffect = new();
	public EffectList m_addEffect = new();
	public Transform m_spawnPoint;

	[Header("Texts")] public string m_extractText = "Pick Fishes";
	public string m_checkText = "Out of Luck";
	public string m_useItemText = "Add Bait";
	public string m_notmoving = "Set sail to catch fishes";
	public string m_inventoryInUseText = "Can't pick up the net. Inventory is busy/full";
	public string m_emptyNet = "Fishnet is empty";

	public List<GameObject> m_acceptedItem = new();

	public ItemDrop m_fishbait = null;


	public Ship m_ship;

	private Container m_container;
	private ZNetView m_nview;

	private Piece m_piece;

	/// <summary>
	/// Every component comes from m_ship rather than this object, so m_ship must be set and must
	/// have a child named "piece_chest" holding a Container. Without a ZDO, nothing is registered
	/// or scheduled.
	/// </summary>
	private void Awake() {
		m_nview = m_ship.GetComponent<ZNetView>();
		m_container = m_ship.transform.Find("piece_chest").GetComponent<Container>();
		m_piece = m_ship.GetComponent<Piece>();

		if (m_nview.GetZDO() == null)
			return;
		if (m_nview.IsOwner() && m_nview.GetZDO().GetLong(ZDOVars.s_lastTime) == 0L)
			m_nview.GetZDO().Set(ZDOVars.s_lastTime, ZNet.instance.GetTime().Ticks);

		m_nview.Register("RPC_Extract", RPC_Extract);
		m_nview.Register("RPC_AddFuel", RPC_AddFuel);
		// Ticks every second, starting one second after Awake.
		InvokeRepeating("UpdateFishnet", 1f, 1f);
	}

	/// <summary>
	/// Checks run in order, and a full net shows only the extract prompt. The final fallback is
	/// reached when fuel exceeds m_maxBait, e.g. 24.5 + 1 bait = 25.5. The fish name shown always
	/// comes from the first entry of m_fishes.
	/// </summary>
	public string GetHoverText() {
		var fuel = GetFuel();
		var fish = GetFishLevel();

		if (fish == m_maxFish)
			return Localization.instance.Localize(
				$"{m_name} ( {m_fishes[0].m_itemData.m_shared.m_name} x {fish} )\n[<color=yellow><b>$KEY_Use</b></color>] {m_extractText}");
		if (fish > 0 && fuel < m_maxBait)
			return Localization.instance.Localize(
				$"{m_name} ( {m_fishes[0].m_itemData.m_shared.m_name} x {fish} )\n[<color=yellow><b>$KEY_Use</b></color>] " +
				m_extractText + "\n[<color=yellow><b>1-8</b></color>] " + m_useItemText);
		if (fish <= 0 && fuel <= m_maxBait)
			return Localization.instance.Localize($"{m_name}\n[<color=yellow><b>1-8</b></color>] " + m_useItemText);
		if (fish > 0 && fuel == m_maxBait)
			return Localization.instance.Localize(
				$"{m_name} ( {m_fishes[0].m_itemData.m_shared.m_name} x {fish} )\n[<color=yellow><b>$KEY_Use</b></color>] " +
				m_extractText);
		if (fuel <= 0f && fish <= 0)
			return Localization.instance.Localize($"{m_name}\n[<color=yellow><b>1-8</b></color>] " + m_useItemText);

		return Localization.instance.Localize($"{m_name}" + m_notmoving);
	}

	public string GetHoverName() => m_name;

	/// <summary>
	/// Held-key repeats are ignored, and extraction is refused while the chest is open. The method
	/// returns true even for an empty net, so the empty message counts as handled.
	/// </summary>
	public bool Interact(Humanoid character, bool repeat, bool alt) {
		if (repeat)
			return false;
		if (GetFishLevel() > 0) {
			if (m_container.IsInUse()) {
				character.Message(MessageHud.MessageType.Center, m_inventoryInUseText);
				return false;
			}

			Extract();
		} else {
			character.Message(MessageHud.MessageType.Center, m_emptyNet);
		}

		return true;
	}

	/// <summary>
	/// Consumes one accepted item and asks the owner to add exactly 1 fuel. The full check refuses
	/// anything above m_maxBait - 1: with 25, fuel 24.3 is refused, while 23.9 is accepted and
	/// becomes 24.9.
	/// </summary>
	public bool UseItem(Humanoid user, ItemDrop.ItemData item) {
		if (item == null || !canUseItem(item)) {
			user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
			return false;
		}

		if (GetFuel() > m_maxBait - 1) {
			user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
			return false;
		}

		user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);

		user.GetInventory().RemoveItem(item.m_shared.m_name, 1);
		m_nview.InvokeRPC("RPC_AddFuel");
		return true;
	}


	private bool canUseItem(ItemDrop.ItemData item) {
		// Matches by drop prefab name. Find returns the GameObject or null, and Unity's implicit
		// bool conversion turns that into the result.
		return m_acceptedItem.Find((GameObject x) => x.name == item.m_dropPrefab.name);
	}

	private void Extract() {
		m_nview.InvokeRPC("RPC_Extract");
	}

	/// <summary>
	/// Moves one randomly rolled fish per level unit into the chest. At the first fish that cannot
	/// be placed, it stores the remainder and stops. Example: level 5 and room for 3 leaves level
	/// 2.
	/// </summary>
	private void RPC_Extract(long caller) {
		var level = GetFishLevel();
		if (level <= 0)
			return;
		m_spawnEffect.Create(m_spawnPoint.position, Quaternion.identity);
		int left = level;
		for (int i = 0; i < level; i++) {
			ItemDrop fish = RollForFish();
			if (!m_container.IsInUse() &&
			    (m_container.m_inventory.HaveEmptySlot() ||
			     m_container.m_inventory.CanAddItem(fish.gameObject, 1))) {
				var data = fish.m_itemData.Clone();
				// ScaleDrops is applied to a quantity of 1, so the item count added may differ
				// from the one unit taken off the level.
				m_container.m_inventory.AddItem(data.m_dropPrefab, Game.instance.ScaleDrops(data, 1));
				left--;
			} else {
				SetFishLevel(left);
				return;
			}
		}

		SetFishLevel(left);
	}

	private ItemDrop RollForFish() {
		// Integer Random.Range excludes the upper bound, so every index is valid; m_fishes must
		// not be empty.
		var i = UnityEngine.Random.Range(0, m_fishes.Count);
		return m_fishes[i];
	}

	private void IncreseLevel(int i) {
		var level = GetFishLevel();
		m_nview.GetZDO().Set(ZDOVars.s_level, level + i);
	}

	private int GetFishLevel() {
		return m_nview.GetZDO().GetInt(ZDOVars.s_level, 0);
	}

	private void SetFishLevel(int level) {
		m_nview.GetZDO().Set(ZDOVars.s_level, level);
	}

	/// <summary>
	/// Visuals refresh before the stop check, so a stopped ship still shows its disabled state.
	/// GetDeltaTime also runs first and resets the stored time, so time spent stopped is dropped
	/// rather than caught up later.
	/// </summary>
	private void UpdateFishnet() {
		if (!m_nview.IsOwner())
			return;
		SetState();
		SetNetState();
		double deltaTime = GetDeltaTime();
		if (m_ship.m_speed == Ship.Speed.Stop)
			return;
		var modifier = timeModifer();
		float accumulator = GetAccumulator() + (float)deltaTime;
		// Caps catch-up: after two hours away, only one hour of steps is simulated.
		if (accumulator > 3600f)
			accumulator = 3600f;

		while (accumulator >= 1f) {
			accumulator -= 1f;
			float fuel = GetFuel();
			// && binds tighter than ||, so with m_maxBait 0 the net works without bait. Skipped
			// steps still consume accumulator time.
			if (m_maxBait != 0 && fuel <= 0f || m_secPerUnit - modifier <= 0f || GetFishLevel() >= m_maxFish)
				continue;
			if (m_maxBait > 0) {
				float secPerBait = m_secPerUnit / m_baitPerProduct;
				float fuelLeft = fuel - 1f / secPerBait;
				// Clamps a tiny remainder to zero so the fuel > 0 checks switch the net off.
				if (fuelLeft < 0.0001f)
					fuelLeft = 0.0f;

				SetFuel(fuelLeft);
			}

			var bakeTimer = GetBakeTimer() + 1f;
			SetBakeTimer(bakeTimer);
			// Example: Half speed in a matching biome at night gives 30 + 20 - 20 = 30, so 120 -
			// 30 = 90 seconds per fish.
			if (bakeTimer >= m_secPerUnit - modifier) {
				SetBakeTimer(0.0f);
				IncreseLevel(1);
			}
		}


		SetAccumulator(accumulator);
	}

	/// <summary>
	/// Stop matches no case and contributes 0; the result ranges from -20 to 60.
	/// </summary>
	private int timeModifer() {
		var modifire = 0;

		switch (m_ship.m_speed) {
			case Ship.Speed.Back:
				modifire = 10;
				break;
			case Ship.Speed.Slow:
				modifire = 20;
				break;
			case Ship.Speed.Half:
				modifire = 30;
				break;
			case Ship.Speed.Full:
				modifire = 40;
				break;
		}

		var biome = CheckBiome();
		if (biome) {
			modifire += 20;
		}

		if (!EnvMan.instance.IsDaylight()) {
			modifire -= 20;
		}

		return modifire;
	}

	/// <summary>
	/// With m_maxFish 25, "low" shows from 2 fish, "mid" from 13 (at least 12.5), and "max" from 19
	/// (at least 18.75). The whole net hides at 25.
	/// </summary>
	private void SetNetState() {
		if (!IsActive()) {
			m_full.SetActive(false);
			return;
		}

		m_full.SetActive(true);
		var level = GetFishLevel();
		if (level > 1) {
			m_full.transform.Find("low").gameObject.SetActive(true);
		} else {
			m_full.transform.Find("low").gameObject.SetActive(false);
		}

		if (level >= m_maxFish * 0.5) {
			m_full.transform.Find("mid").gameObject.SetActive(true);
		} else {
			m_full.transform.Find("mid").gameObject.SetActive(false);
		}

		if (level >= m_maxFish * 0.75) {
			m_full.transform.Find("max").gameObject.SetActive(true);
		} else {
			m_full.transform.Find("max").gameObject.SetActive(false);
		}

		if (level >= m_maxFish) {
			m_full.SetActive(false);
		}
	}

	/// <summary>
	/// Fuel first decides the fueled and enabled look; a stopped ship or a full net then forces the
	/// disabled look.
	/// </summary>
	private void SetState() {
		if (GetFuel() > 0f) {
			m_fueled.SetActive(true);
			m_enabled.SetActive(true);
			m_disabled.SetActive(false);
		} else {
			m_enabled.SetActive(false);
			m_disabled.SetActive(true);
			m_fueled.SetActive(false);
		}

		if (m_ship.m_speed == Ship.Speed.Stop) {
			m_enabled.SetActive(false);
			m_disabled.SetActive(true);
		} else {
			if (GetFishLevel() == m_maxFish) {
				m_enabled.SetActive(false);
				m_disabled.SetActive(true);
			}

			if (GetFishLevel() == m_maxFish) {
				m_enabled.SetActive(false);
				m_disabled.SetActive(true);
			}
		}
	}


	private float GetFuel() {
		return !m_nview.IsValid() ? 0f : m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);
	}

	private void SetFuel(float fuel) {
		if (!m_nview.IsValid())
			return;
		m_nview.GetZDO().Set(ZDOVars.s_fuel, fuel);
	}

	/// <summary>
	/// Only the owner writes fuel. The effect is parented to this transform.
	/// </summary>
	private void RPC_AddFuel(long sender) {
		if (!m_nview.IsOwner())
			return;
		SetFuel(GetFuel() + 1f);
		if (m_spawnPoint) {
			m_addEffect.Create(m_spawnPoint.position, transform.rotation, transform);
		}
	}

	private float GetAccumulator() {
		return !m_nview.IsValid() ? 0f : m_nview.GetZDO().GetFloat(ZDOVars.s_accTime, 0f);
	}

	private void SetAccumulator(float t) {
		if (!m_nview.IsValid())
			return;
		m_nview.GetZDO().Set(ZDOVars.s_accTime, t);
	}

	/// <summary>
	/// On the first call, the default is now, so it returns 0. It then stores now, so each call
	/// measures from the previous call.
	/// </summary>
	private double GetDeltaTime() {
		var time = ZNet.instance.GetTime();
		DateTime dateTime =
			new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_startTime, time.Ticks));
		var totalSeconds = (time - dateTime).TotalSeconds;
		m_nview.GetZDO().Set(ZDOVars.s_startTime, time.Ticks);
		return totalSeconds;
	}

	private bool IsActive() {
		return m_nview.IsValid() && GetFuel() > 0f && m_ship.m_speed != Ship.Speed.Stop;
	}

	private float GetBakeTimer() {
		return !m_nview.IsValid() ? 0f : m_nview.GetZDO().GetFloat(ZDOVars.s_bakeTimer, 0f);
	}

	private void SetBakeTimer(float t) {
		if (!m_nview.IsValid())
			return;
		m_nview.GetZDO().Set(ZDOVars.s_bakeTimer, t);
	}

	private bool CheckBiome() {
		return (Heightmap.FindBiome(transform.position) & m_biome) != 0;
	}

	/// <summary>
	/// Spawns bait for the whole part of the fuel only, e.g. 3.7 drops 3. It then drops one random
	/// fish per level unit until the level reaches 0.
	/// </summary>
	private void DropAllItems() {
		if (GetFuel() > 0.0) {
			float fuel = m_nview.GetZDO() == null ? 0.0f : m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0.0f);
			for (int index = 0; index < (int)fuel; ++index)
				ItemDrop.OnCreateNew(
					Instantiate(m_fishbait.gameObject,
						transform.position + Vector3.up + UnityEngine.Random.insideUnitSphere * 0.3f,
						Quaternion.Euler(0.0f, UnityEngine.Random.Range(0, 360), 0.0f)));
		}

		while (GetFishLevel() > 0) {
			ItemDrop itemDrop = RollForFish();
			if (itemDrop != null) {
				var data = itemDrop.m_itemData.Clone();
				Vector3 position = transform.position + Vector3.up +
				                   UnityEngine.Random.insideUnitSphere * 0.3f;
				Quaternion rotation =
					Quaternion.Euler(0.0f, UnityEngine.Random.Range(0, 360), 0.0f);
				ItemDrop.OnCreateNew(Instantiate(data.m_dropPrefab, position, rotation));
				SetFishLevel(GetFishLevel() - 1);
			}
		}
	}

	/// <summary>
	/// Only the owner drops items, so they spawn once.
	/// </summary>
	private void OnDestroyed() {
		if (!m_nview.IsOwner())
			return;
		DropAllItems();
	}
}
