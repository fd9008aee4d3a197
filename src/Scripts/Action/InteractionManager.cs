using UnityEngine;
using System.Collections;

public class InteractionManager : MonoBehaviour
{
    public static InteractionManager ms_Instance = null;

    [System.NonSerialized]
    public bool m_DisableInteractions;


    // Variables

    // Internal

    private bool m_DisableInteractionsInternal = false;
    private float m_EnableInteractionsDelay = 1.0f;
    private float m_EnableInteractionsTimer = 0.0f;

    ArrayList m_ActiveInteractions = new ArrayList();

    void Awake()
    {
        // Only one manager is expected; the last one to wake becomes the shared instance.
        ms_Instance = this;
    }

    void Start()
    {
        // The initial inspector value applies at once, with no re-enable delay.
        m_DisableInteractionsInternal = m_DisableInteractions;
        m_EnableInteractionsTimer = m_EnableInteractionsDelay;
    }

    public void OnInteractionActive(Interaction interaction)
    {
        m_ActiveInteractions.Add(interaction);
    }

    public void OnInteractionInactive(Interaction interaction)
    {
        m_ActiveInteractions.Remove(interaction);
    }

    void Update()
    {
        // Closest-interaction selection needs the player's position, so nothing happens until a
        // controller exists.
        if (null == GameManager.ms_Instance.m_PlayerController)
            return;

        // Check disable
        if (m_DisableInteractions != m_DisableInteractionsInternal)
        {
            // 1/ If m_DisableInteractions becomes true, instantly stop them (avoid doing things when the Player has changed position
            // like when he's been teleported, just before loading a new level
            if (m_DisableInteractions)
            {
                m_DisableInteractionsInternal = m_DisableInteractions;
                m_EnableInteractionsTimer = m_EnableInteractionsDelay;
            }
            else
            {
                // 2/ If it becomes false, wait for a delay to be sure the Player has a valid position
                m_EnableInteractionsTimer -= Time.deltaTime;
                // Re-enabling waits until the flag has stayed false for the full delay, e.g. 1.0 s
                // is roughly 60 frames at 60 fps.
                if (m_EnableInteractionsTimer <= 0.0f)
                {
                    m_DisableInteractionsInternal = m_DisableInteractions;
                    m_EnableInteractionsTimer = m_EnableInteractionsDelay;
                }
            }
        }
        else
        {
            // Reset the timer, so that if yet another dangerous flag (ie, teleportation) is set, the Player can't instantly
            // trigger an interaction with objects
            m_EnableInteractionsTimer = m_EnableInteractionsDelay;
        }


        // Go for Interactions if enabled
        if (m_ActiveInteractions.Count > 0)
        {
            Interaction closest = null;
            // All are cleared first so at most one, the closest, ends the frame interactable.
            if (m_ActiveInteractions.Count > 1)
            {
                Vector3 playerPos = GameManager.ms_Instance.m_PlayerController.transform.position;
                foreach (Interaction interaction in m_ActiveInteractions)
                {
                    interaction.SetInteractable(false);
                }
                float bestDist = float.MaxValue;
                foreach (Interaction interaction in m_ActiveInteractions)
                {
                    float distanceToPlayer = Vector3.Distance(playerPos, interaction.transform.position);
                    // Strict comparison keeps the earliest listed interaction when distances tie.
                    if (distanceToPlayer < bestDist)
                    {
                        bestDist = distanceToPlayer;
                        closest = interaction;
                    }
                }
            }
            else
            {
                closest = m_ActiveInteractions[0] as Interaction;
                closest.SetInteractable(false); // 1 obj, should be overriden before displaying
            }

            // While disabled, every listed interaction stays cleared from above, so no icon shows
            // and activation input is ignored.
            if( (null != closest) && ! m_DisableInteractionsInternal)
            {
                closest.SetInteractable(true);

                if (GameManager.ms_Instance.IsPlayerActionTriggered())
                {
                    closest.OnPlayerActivate();
                }
            }
        }
    }

}
