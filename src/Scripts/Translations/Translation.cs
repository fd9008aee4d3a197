/*
 * Holds one string per language, indexed by the E_Language value. It returns an empty string when
 * the array is missing, too short, or holds null at that index.
 */
using UnityEngine;

public class Translation : MonoBehaviour
{
    [SerializeField]
    [HideInInspector]
    private string[] m_Translations;

    public string GetTranslation(E_Language language)
    {
        if (null != m_Translations)
        {
            var languageIndex = (int)language;
            var maxLanguages = m_Translations.Length;
            if (maxLanguages > languageIndex)
            {
                var translation = m_Translations[languageIndex];
                if (null != translation)
                {
                    return translation;
                }
            }
        }

        return string.Empty;
    }
}
