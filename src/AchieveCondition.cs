/*
 * Serializable achievement condition holding one float parameter set in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class AchieveCondition
{
    [Header("参数1")]
    [SerializeField]
    private float param1;
    public float Param1 { get { return param1; } }
}
