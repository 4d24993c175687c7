/*
 * ScriptableObject asset listing achievement entries; GetDatas returns the serialized list itself,
 * not a copy.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "AchieveDatabase", menuName = "Data/Achieve Database")]
public class AchieveDatabase : ScriptableObject
{
    [SerializeField]
    private List<AchieveData> datas = new();

    public int Count
    {
        get { return datas.Count; }
    }

    public List<AchieveData> GetDatas()
    {
        return datas;
    }
}
