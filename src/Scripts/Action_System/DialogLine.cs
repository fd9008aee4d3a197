/*
 * Shows a dialog line as an action. StartAction picks the bubble and icon, falling back to the
 * shared defaults, and looks up the actor through ActorManager unless the template is Custom. It
 * also uses a non-empty translation when one is found and hands the text to the bubble's
 * ScrollingText. UpdateAction then keeps the bubble over the actor and finishes only after three
 * things: the scrolling has ended, m_DialogDelay seconds have passed, and the player's action has
 * been triggered if a validate icon exists. Finishing and cancelling both hide the bubble and
 * icon.
 */
using UnityEngine;

namespace Action
{
    // A line of text in a speech bubble over its actor; with a validate icon, it waits for the player's action.
    public class DialogLine : Action
    {
        /// <summary>
        /// Shared fallbacks, copied into the instance fields at start only when a line sets no
        /// bubble or icon of its own.
        /// </summary>
        public static GameObject ms_DefaultSpeechBubble = null;
        public static GameObject ms_DefaultValidateIcon = null;

        public E_ActorTemplate m_ActorTemplate = E_ActorTemplate.Player;
        public GameObject m_Actor;

        public string m_Text;

        public float m_DialogDelay = 0.5f;

        public GameObject m_SpeechBubble;
        public GameObject m_ValidateIcon;

        private float m_DialogTimer = 0.0f;

        public override void StartAction()
        {
            if (null == m_SpeechBubble)
            {
                m_SpeechBubble = ms_DefaultSpeechBubble;
            }
            if (null == m_ValidateIcon)
            {
                m_ValidateIcon = ms_DefaultValidateIcon;
            }
            // For any template but Custom, the registered actor overwrites whatever m_Actor held;
            // Custom keeps m_Actor as set.
            if (m_ActorTemplate != E_ActorTemplate.Custom)
            {
                m_Actor = ActorManager.ms_Instance.GetActor(m_ActorTemplate);
            }

            string text = m_Text;
            Translation translation = GetComponent<Translation>();
            if (null != translation && null != TranslationManager.ms_Instance)
            {
                string translatedText = translation.GetTranslation(TranslationManager.ms_Instance.m_CurrentLanguage);
                // An empty translation counts as missing, so the untranslated m_Text is kept.
                if (translatedText.Length > 0)
                {
                    text = translatedText;
                }
            }

            // Reset on every start, so a line started again waits the full delay again.
            m_DialogTimer = 0.0f;
            m_SpeechBubble.GetComponentInChildren<ScrollingText>().SetText(text);
            m_SpeechBubble.SetActive(true);
            // The icon stays hidden until the delay has run out in UpdateAction.
            if (null != m_ValidateIcon)
            {
                m_ValidateIcon.SetActive(false);
            }
            UpdateBubblePosition();
        }

        public override bool UpdateAction()
        {
            // Repositioned every frame, even while the text scrolls, so the bubble follows a
            // moving actor.
            UpdateBubblePosition();

            if (m_SpeechBubble.GetComponentInChildren<ScrollingText>().IsScrolling())
            {
                return false;
            }

            // The delay counts only updates after scrolling has ended. For example, with the
            // default 0.5 and frames of 0.2 seconds, the timer goes 0, 0.2, 0.4, 0.6, so the
            // fourth such update passes this check.
            if (m_DialogTimer < m_DialogDelay)
            {
                m_DialogTimer += Time.deltaTime;
                return false;
            }

            // Without an icon the line ends by itself after the delay; with one, it is shown and
            // the line waits each frame for GameManager to report the player's action.
            if (null != m_ValidateIcon)
            {
                m_ValidateIcon.SetActive(true);
                if (!GameManager.ms_Instance.IsPlayerActionTriggered())
                {
                    return false;
                }
            }

            HideDialog();
            return true;
        }

        public override void CancelAction()
        {
            HideDialog();
        }

        private void HideDialog()
        {
            m_SpeechBubble.SetActive(false);
            if (null != m_ValidateIcon)
            {
                m_ValidateIcon.SetActive(false);
            }
        }

        private void UpdateBubblePosition()
        {
            // With no actor the bubble stays wherever it already is.
            if (null == m_Actor)
            {
                return;
            }

            Transform anchor = m_Actor.transform;
            DialogAnchor dialogAnchor = m_Actor.GetComponent<DialogAnchor>();
            // A DialogAnchor with a set anchor replaces the actor's own transform as the point the
            // bubble follows.
            if (null != dialogAnchor && null != dialogAnchor.m_Anchor)
            {
                anchor = dialogAnchor.m_Anchor;
            }

            RectTransform bubbleTransform = m_SpeechBubble.GetComponent<RectTransform>();
            bubbleTransform.SetWorldPointInCanvas(anchor.position, Camera.main);
        }
    }
}
