/*
 * Keeps a ship's anchor state as the "enabledAnchor" flag on the networked object's ZDO. Using the
 * switch sends a toggle RPC to every peer, and only the owner flips the flag. SetEnabled then
 * plays an effect, swaps the enabled and disabled visuals, and freezes or releases the ship's
 * Rigidbody. Each second every instance compares its cached status with the ZDO and reapplies
 * SetEnabled when they differ, which is how peers that did not flip the flag catch up. Awake needs
 * a valid view, and it caches the Rigidbody that SetEnabled uses.
 */
using System;
using System.IO;
using UnityEngine;

namespace TortaVel
{
    class AnchorSwitch : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Assigned on the object rather than looked up; if it is invalid, Awake returns before
        /// registering the RPC or starting the poll.
        /// </summary>
        public ZNetView m_nview;
        public Ship m_ship;
        public string m_name = "";
        public GameObject m_disabled;
        public GameObject m_enabled;
        public GameObject m_resetPoint;
        public GameObject m_anchor;
        public EffectList m_activateEffect = new EffectList();
        public Rigidbody rigidbody;
        /// <summary>
        /// Last state applied to the visuals and physics; UpdateStatus compares it with the ZDO so
        /// the work is only redone on a change.
        /// </summary>
        public bool m_currrentStatus = false;

        public string turnOffMessage = "";
        public string turnOnMessage = "";
        public EffectList m_deactivateEffect = new EffectList();

        private void Awake()
        {
            if (!m_nview.IsValid())
                return;
            // An empty name gets a default so the hover name and the fallback message always have
            // text.
            if (m_name == "")
            {
                m_name = " Active Me";
            }
            if (m_nview.IsValid())
            {
                m_nview.Register("RPC_ToggleAnchor", new System.Action<long>(RPC_ToggleAnchor));

            }
            // SetEnabled sets constraints on this Rigidbody, so m_ship must carry one before the
            // first SetEnabled below.
            rigidbody = m_ship.GetComponent<Rigidbody>();

            m_currrentStatus = IsEnabled();
            // Reapplying the stored flag at load restores the saved anchor state, including its
            // effect and constraints.
            SetEnabled(m_currrentStatus);
            InvokeRepeating("UpdateStatus", 1f, 1f);
        }

        private void UpdateStatus()
        {
            if(m_currrentStatus != IsEnabled())
            {
                SetEnabled(IsEnabled());
                m_currrentStatus = IsEnabled();
            }
        }

        public string GetHoverText()
        {
            if (IsEnabled())
            {
                return Localization.instance.Localize("\n[<color=yellow><b>$KEY_Use</b></color>] Pull Anchor");
            }
            else
            {
                return Localization.instance.Localize("\n[<color=yellow><b>$KEY_Use</b></color>] Drop Anchor");
            }
        }

        public string GetHoverName()
        {
            return m_name;
        }
        public void ToggleAnchor(long uid)
        {
            m_nview.InvokeRPC(ZNetView.Everybody, "RPC_ToggleAnchor", uid);
        }

        private void RPC_ToggleAnchor(long uid)
        {
            // Only the owner flips the flag, so one write happens per toggle; other peers apply it
            // through UpdateStatus within about a second.
            if (!m_nview.IsOwner())
                return;
            SetEnabled(!IsEnabled());
        }

        /// <summary>
        /// Reports false whenever the view is invalid, whatever was stored.
        /// </summary>
        public bool IsEnabled() => m_nview.IsValid() && m_nview.GetZDO().GetBool("enabledAnchor");

        private void SetEnabled(bool enabled)
        {
            m_nview.GetZDO().Set("enabledAnchor", enabled);
            m_currrentStatus = enabled;
            if (enabled)
                m_activateEffect.Create(this.transform.position, this.transform.rotation);
            else
                m_deactivateEffect.Create(this.transform.position, this.transform.rotation);
            if (m_disabled && m_enabled)
            {
                m_disabled.SetActive(!enabled);
                m_enabled.SetActive(enabled);
                if (enabled)
                {
                    m_nview.InvokeRPC("Stop");
                    // Position is frozen on X and Z and every rotation axis is frozen, so only
                    // vertical Y movement stays free.
                    rigidbody.constraints = RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionX |RigidbodyConstraints.FreezePositionZ;
                }
                else
                {
                    rigidbody.constraints = RigidbodyConstraints.None;
                }
            }
            else
            {
                // Without both visual objects, neither the visuals nor the Rigidbody constraints
                // change, although the ZDO flag and effect were already set.
                Debug.LogWarning("[SHIPYARD] No object to Toggle");
            }
        }

        public bool Interact(Humanoid character, bool repeat, bool alt)
        {
            if (repeat)
                return false;
            // Returning true here uses up the interaction without toggling when the position is
            // under a private area the player cannot access.
            if (!PrivateArea.CheckAccess(this.transform.position))
                return true;
            // Read before the toggle is sent, so true means the anchor is being dropped now; the
            // message below is picked from this value.
            bool dropped = !IsEnabled();
            ToggleAnchor(character.GetComponent<Player>().GetPlayerID());
            // Custom messages are used only when both are set; otherwise a generated
            // "dropped"/"picked up" text is shown.
            if (turnOffMessage != "" && turnOnMessage != "")
            {
                character.Message(MessageHud.MessageType.Center, dropped ? turnOnMessage : turnOffMessage);
            }
            else
            {
                character.Message(MessageHud.MessageType.Center, m_name + " was " + (dropped ? "dropped" : "picked up"));
            }
            
            return true;
        }
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }
}
