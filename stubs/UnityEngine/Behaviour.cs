// Stand-in for the Unity engine (UnityEngine.Behaviour): a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                var mb = this as MonoBehaviour;
                if (mb == null || mb.m_Destroyed || gameObject == null) return;
                if (value)
                {
                    if (mb.m_Awoken && gameObject.activeInHierarchy) Engine.EnableBehaviour(mb);
                }
                else Engine.DisableBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled
        {
            get
            {
                var mb = this as MonoBehaviour;
                if (mb != null) return mb.m_EnabledState && !mb.m_Destroyed;
                return m_Enabled && gameObject != null && gameObject.activeInHierarchy;
            }
        }
    }
}
