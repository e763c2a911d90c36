/*
 * Lets a player claim a ship and name it, storing the owner id, owner name and ship name in the
 * ship's ZDO. Awake registers the owner and name RPCs and polls UpdateText every second, copying
 * the stored name into m_shipName and the text widget whenever they differ. Interact claims an
 * unowned ship for the local player and opens a text prompt for the owner; entered text arrives
 * through SetText, which shows it and writes it back to the ZDO. Hover text depends on whether the
 * ship is claimed, named and owned by the local player.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace TortaVel;

public class ShipOwnerName : MonoBehaviour, Hoverable, Interactable, TextReceiver
{
	public Text m_textWidget;

	public string m_shipName = "";

	/// <summary>
	/// Passed as the maximum input length to the text prompt.
	/// </summary>
	public const int m_characterLimit = 100;
	
	public string m_owner = "";

	public string m_maintext = "$piece_bed_unclaimed";
	public string m_name = "";

	public ZNetView m_nview;

	public Ship m_ship;


	/// <summary>
	/// Uses the ship's ZNetView when none is assigned. Without a ZDO, the RPCs and polling are
	/// never set up.
	/// </summary>
	private void Awake() {
		if (m_nview == null) {
			m_nview = m_ship.GetComponent<ZNetView>();
		}
		
		if (m_nview.GetZDO() == null)
			return;
		// nameof keeps these names identical to the strings SetOwner and SetShipName invoke.
		m_nview.Register<long, string>(nameof(SetOwner), RPC_SetOwner);
		m_nview.Register<long, string>(nameof(SetShipName), RPC_SetShipName);
		UpdateText();
		InvokeRepeating(nameof(UpdateText), 0f, 1f);
	}

	public string GetHoverText() {
		// Non-owners see a "Restricted" text that is not localized.
		if (GetOwner() == 0L) return Localization.instance.Localize("Unclaimed ship \n[<color=yellow><b>$KEY_Use</b></color>] $piece_bed_claim");
		string text = GetText();
		if (GetOwner() != 0L && (text == "" || text == null))
			return Localization.instance.Localize(GetOwnerName() + "\n[<color=yellow><b>$KEY_Use</b></color>] Set Ship Name");
		return !IsMine() ? "Restricted\n" + text + "\n[Owner] " + GetOwnerName() : Localization.instance.Localize(text + "\n[<color=yellow><b>$KEY_Use</b></color>] Change Name") + "\n[Owner] " + GetOwnerName();
	}

	public string GetHoverName() => m_shipName;

	/// <summary>
	/// The name sent to everyone is m_shipName as it stands when Interact runs; the typed text
	/// reaches this object later through SetText.
	/// </summary>
	public bool Interact(Humanoid human, bool repeat, bool alt) {
		if (repeat || m_nview.GetZDO() == null) return false;
		var myId = Game.instance.GetPlayerProfile().GetPlayerID();
		var ownerId = GetOwner();
		if (ownerId == 0) {
			ZLog.Log("Has no owner");
			SetOwner(myId, Game.instance.GetPlayerProfile().GetName());
			TextInput.instance.RequestText(this, "$piece_sign_input", m_characterLimit);
			UpdateText();
			SetShipName(myId, m_shipName);
			return true;
		}

		if (IsMine()) {
			ZLog.Log("Is mine");
			TextInput.instance.RequestText(this, "$piece_sign_input", m_characterLimit);
			UpdateText();
			SetShipName(myId, m_shipName);
			return true;
		}

		return false;
	}

	public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;


	public string GetText() {
		// When the key is unset, the fixed default is returned, so the first UpdateText on a new
		// ship adopts and stores it.
		return m_nview.GetZDO().GetString("ShipName", "O-dynie");
	}


	public void SetText(string text) {
		SetupTextWIdget(text);
		// Unity runs a coroutine up to its first yield inside StartCoroutine, so ApplyName runs
		// before SetText returns.
		StartCoroutine(GetName(text, ApplyName));
	}

	private void UpdateText() {
		string text = GetText();
		// Skips rewriting when nothing changed, which keeps the one-second poll cheap.
		if (m_shipName == text)
			return;
		SetText(text);
	}

	private void ApplyName(string shipName) {
		m_nview.GetZDO().Set("ShipName", shipName);
		m_shipName = shipName;
	}

	public IEnumerator GetName(string text, System.Action<string> callback) {
		callback(text);
		yield return null;
	}


	public void SetupTextWIdget(string text) {
		m_shipName = text;
		if (m_textWidget != null) {
			m_textWidget.text = m_shipName;
		} else {
			Debug.LogWarning("Text widget not found");
		}
	}

	private bool IsMine() {
		return Game.instance.GetPlayerProfile().GetPlayerID() == GetOwner();
	}

	private void SetOwner(long uid, string name) {
		m_nview.InvokeRPC("SetOwner", uid, name);
	}

	private void SetShipName(long uid, string name) {
		// Sent to every peer, but each handler returns unless it owns the ZNetView, so only the
		// owner writes the ZDO.
		m_nview.InvokeRPC(ZNetView.Everybody, "SetShipName", uid, name);
	}

	private void RPC_SetOwner(long sender, long uid, string name) {
		if (!m_nview.IsOwner())
			return;
		m_nview.GetZDO().Set(ZDOVars.s_owner, uid);
		m_nview.GetZDO().Set(ZDOVars.s_ownerName, name);
	}

	private void RPC_SetShipName(long sender, long uid, string name) {
		if (!m_nview.IsOwner()) return;
		m_nview.GetZDO().Set("ShipName", name);
		SetText(name);
	}

	/// <summary>
	/// 0 means unclaimed, including when there is no ZDO.
	/// </summary>
	private long GetOwner() {
		return m_nview.GetZDO() == null ? 0L : m_nview.GetZDO().GetLong(ZDOVars.s_owner);
	}

	private string GetOwnerName() {
		return m_nview.GetZDO() == null ? "" : m_nview.GetZDO().GetString(ZDOVars.s_ownerName);
	}
}
