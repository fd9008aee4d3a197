/*
 * Keeps a table from actor template to the character and game object playing it, so that actions
 * such as DialogLine can find an actor by template. Awake stores the instance in the static
 * ms_Instance, which callers read. GetActor returns an object only for templates that SetActor has
 * already registered.
 */
using UnityEngine;
using System.Collections;

namespace Action
{
    public class ActorManager : MonoBehaviour
    {
        public static ActorManager ms_Instance = null;

        private class ActorData
        {
            public Character.E_Character m_Character;
            public GameObject m_Actor;
        }

        /// <summary>
        /// Keys are boxed E_ActorTemplate values. Setting a template again replaces its entry, and
        /// a template never set reads as null, which GetActor passes on as a null actor.
        /// </summary>
        private Hashtable m_Actors = new Hashtable(); // of E_ActorTemplate -> ActorData

        void Awake()
        {
            ms_Instance = this;
        }

        public void SetActor(E_ActorTemplate template, Character.E_Character character, GameObject actor)
        {
            ActorData actorData = new ActorData();
            actorData.m_Character = character;
            actorData.m_Actor = actor;
            m_Actors[template] = actorData;
        }

        public GameObject GetActor(E_ActorTemplate template)
        {
            ActorData actorData = m_Actors[template] as ActorData;
            return null != actorData ? actorData.m_Actor : null;
        }

        /// <summary>
        /// Only the three named characters map to templates of their own; any other character gives
        /// Custom.
        /// </summary>
        public E_ActorTemplate GetActorTemplate(Character.E_Character character)
        {
            switch (character)
            {
                case Character.E_Character.Yann: return E_ActorTemplate.Yann;
                case Character.E_Character.Sophie: return E_ActorTemplate.Sophie;
                case Character.E_Character.Dallas: return E_ActorTemplate.Dallas;
            }
            return E_ActorTemplate.Custom;
        }
    }
}
