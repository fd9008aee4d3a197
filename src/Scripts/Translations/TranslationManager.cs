/*
 * Publishes the most recently awakened instance statically; the language starts at _COUNT.
 */
using UnityEngine;

public class TranslationManager : MonoBehaviour
{
    public static TranslationManager ms_Instance = null;

    public E_Language m_CurrentLanguage = E_Language._COUNT;

    void Awake()
    {
        ms_Instance = this;
    }
}
