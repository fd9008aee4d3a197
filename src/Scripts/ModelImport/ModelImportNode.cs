/*
 * Import data for a single object, with at most one per GameObject: node type, scene, an optional
 * custom source name, and rename pairs that map a transform's current name back to its original.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class ModelImportNode : MonoBehaviour
{
    public enum E_Type
    {
        Default,
        Armature,
        Model,
    };

    public E_Type m_Type = E_Type.Default;

    public string m_CustomNameSource;

    public E_ModelImportScene m_Scene;

    [System.Serializable]
    public class RenameData
    {
        public string m_OriginalName;
        public string m_ModifiedName;
    }
    public RenameData[] m_RenamedTransforms;

    /// <summary>
    /// The first exact match on the modified name wins, and names with no entry come back
    /// unchanged.
    /// </summary>
    public string GetTransformOriginalName(string currentName)
    {
        for (int i = 0; i < m_RenamedTransforms.Length; ++i)
        {
            if (m_RenamedTransforms[i].m_ModifiedName == currentName)
            {
                return m_RenamedTransforms[i].m_OriginalName;
            }
        }

        return currentName;
    }
}
