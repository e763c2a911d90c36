using UnityEngine;

namespace TortaVel
{
    // The ram hits only while the ship moves fast enough
    public class VehicleMovementDamage : MonoBehaviour
    {
        public GameObject m_runDamageObject;
        public float m_speedTreshold = 5f;

        private Rigidbody m_body;

        public void setup()
        {
            m_body = GetComponent<Rigidbody>();
            CancelInvoke();
            InvokeRepeating("UpdateDamage", 0f, 0.5f);
        }

        private void UpdateDamage()
        {
            m_runDamageObject.SetActive(m_body.velocity.magnitude >= m_speedTreshold);
        }
    }
}
