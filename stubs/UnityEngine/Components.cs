// Stand-in for the Unity engine (not Unity): animator, camera, canvas and effect components, written from the project's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private string m_State = string.Empty;
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        // A trigger moves the state to the trigger's name.
        public void SetTrigger(string name)
        {
            m_State = name;
        }

        public void ResetTrigger(string name)
        {
        }

        public void Play(string stateName)
        {
            m_State = stateName;
        }

        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
        }

        // Damps towards the value over dampTime.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(name);
            m_Floats[name] = dampTime > 0.0f ? current + (value - current) * Mathf.Min(1.0f, deltaTime / dampTime) : value;
        }

        private float GetFloat(string name)
        {
            float value;
            return m_Floats.TryGetValue(name, out value) ? value : 0.0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_State);
        }

        // Back to the entry state when deactivated, so that it starts there when activated again.
        void OnDisable()
        {
            m_State = string.Empty;
        }
    }

    public struct AnimatorStateInfo
    {
        private string m_State;

        internal AnimatorStateInfo(string state)
        {
            m_State = state;
        }

        public bool IsTag(string tag)
        {
            return m_State == tag;
        }
    }

    public class Camera : Behaviour
    {
        private const float FIELD_OF_VIEW = 60.0f;

        // The enabled camera tagged MainCamera on an active object.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Scene.ms_Objects)
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera camera = go.GetComponent<Camera>();
                        if (null != (object)camera && camera.enabled)
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        // Pinhole projection to pixels, z is the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = 0.5f * Screen.height / Mathf.Tan(0.5f * FIELD_OF_VIEW * Mathf.Deg2Rad);
            float depth = Mathf.Abs(local.z) > 1e-5f ? local.z : 1e-5f;
            return new Vector3(0.5f * Screen.width + focal * local.x / depth, 0.5f * Screen.height + focal * local.y / depth, local.z);
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }

    public class TrailRenderer : Behaviour
    {
        public void Clear()
        {
        }
    }
}
