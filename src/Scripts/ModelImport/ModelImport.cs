/*
 * Inspector lists of source model scenes and per-prefab import settings.
 */
using UnityEngine;

public class ModelImport : MonoBehaviour
{
    public ModelImportSceneData[] m_SourceScenes;
    public ModelImportData[] m_Data;
}
