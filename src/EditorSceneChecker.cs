/*
 * MonoBehaviour whose Awake, Start, OnEnable and OnDisable methods are all empty.
 */
using UnityEngine;
using DG.Tweening;

public class EditorSceneChecker : MonoBehaviour
{
    void Awake()
    {
        
    }

    void Start()
    {   
        
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        
    }
}
