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
                var translation = m_Translations[(int)language];
                if (null != translation)
                {
                    return m_Translations[(int)language];
                }
            }
        }

        return string.Empty;
    }
}
