/*
 * Interact checks private-area access and sends RPC_UseRamp through m_nview, and only the owner
 * flips the rampOpen flag in the ZDO. UpdateState runs at once on the owner and every 0.2 seconds
 * on each instance. It compares that flag with the cached m_open, and only on a change plays the
 * open or close effects and toggles m_openEnable.
 */
using UnityEngine;

namespace TortaVel
{
    // The Holk's ramp: opens and closes like a door, its state kept in the ship's ZDO and shown on every client
    public class ShipRamp : MonoBehaviour, Hoverable, Interactable
    {
        public ZNetView m_nview;
        public string m_name = "ramp";
        public GameObject m_openEnable;
        public EffectList m_openEffects = new EffectList();
        public EffectList m_closeEffects = new EffectList();
        private bool m_open;

        private void Awake()
        {
            if (!m_nview.IsValid())
                return;
            m_nview.Register("RPC_UseRamp", new System.Action<long>(RPC_UseRamp));
            // SetOpen is called directly, so an already open ramp loads open without playing the
            // open effects.
            SetOpen(IsOpen());
            InvokeRepeating("UpdateState", 0f, 0.2f);
        }

        public bool IsOpen() => m_nview.IsValid() && m_nview.GetZDO().GetBool("rampOpen");

        public string GetHoverText()
        {
            return Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] " + (IsOpen() ? "Close" : "Open"));
        }

        public string GetHoverName()
        {
            return m_name;
        }

        public bool Interact(Humanoid character, bool repeat, bool alt)
        {
            if (repeat)
                return false;
            // Without access the ramp does not move, but returning true still reports the
            // interaction as handled.
            if (!PrivateArea.CheckAccess(transform.position))
                return true;
            m_nview.InvokeRPC("RPC_UseRamp");
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        private void RPC_UseRamp(long uid)
        {
            if (!m_nview.IsOwner())
                return;
            // The flag is toggled from its current ZDO value, so two quick uses open and then
            // close the ramp again.
            m_nview.GetZDO().Set("rampOpen", !IsOpen());
            UpdateState();
        }

        // Shows the state kept in the ZDO: the owner at once, the other clients as it reaches them
        private void UpdateState()
        {
            bool open = IsOpen();
            if (open == m_open)
                return;
            (open ? m_openEffects : m_closeEffects).Create(transform.position, transform.rotation);
            SetOpen(open);
        }

        private void SetOpen(bool open)
        {
            m_open = open;
            if (m_openEnable)
            {
                m_openEnable.SetActive(open);
            }
        }
    }
}
