/*
 * Serializable import settings. Each prefab has node entries giving a type, a scene, source and
 * prefab names and a reimport flag, and each scene has a model file.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ModelImportData
{
    public GameObject m_Prefab;

    [System.Serializable]
    public class NodeData
    {
        public ModelImportNode.E_Type m_Type;
        public E_ModelImportScene m_Scene;
        public string m_NameSource;
        public string m_NamePrefab;
        public bool m_MaterialReimport;
    }
    public NodeData[] m_NodeData;
}

[System.Serializable]
public class ModelImportSceneData
{
    public E_ModelImportScene m_Scene;
    public GameObject m_ModelFile;
}
