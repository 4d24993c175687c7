/*
 * Keeps the list of active magic components and creates them by id. Each known magic id maps to an
 * index; AddMagic makes a new GameObject, adds the component whose type is named "Magic" plus that
 * index, and gives it its data. InitData destroys every created object and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

//魔法管理器
public class MagicManger : UISingleton<MagicManger>
{
    public List<BaseMagic> magics = new List<BaseMagic>();
    private void Start()
    {
        _ = AppData.isInBattle;
    }

    public void InitData()
    {
        foreach (var magic in magics)
        {
            Destroy(magic.gameObject);
        }
        magics.Clear();
    }

    private void Update()
    {

    }
    /// <summary>
    /// Id 71 maps to index 5, so AddMagic looks up the type Magic5. An id missing here makes the
    /// lookup throw KeyNotFoundException.
    /// </summary>
    private Dictionary<int, int> indexIdRelaion = new()
    {
        {42 , 0},
        {48 , 1},
        {54 , 2},
        {60 , 3},
        {66 , 4},
        {71 , 5},
        {76 , 6},
        {81 , 7},
        {86 , 8},
        {92 , 9},
        {98 , 10},
        {104 , 11},
        {109 , 12},
        {115 , 13},
        {123 , 14},
        {130 , 15},
        {137, 16},
        {143 , 17},
        {146 , 18},
        {154 , 19},
        {161 , 20},
    };

    public void AddMagic(int magiceId)
    {
        MagicData data = DataSource.Instance.magicsDatabase.GetData(magiceId);
        int index = indexIdRelaion[magiceId];
        GameObject go = new GameObject("Magic_" + index.ToString());
        string scriptName = "Magic" + index.ToString();
        // If no type has that name, the empty GameObject stays in the scene and only a warning is
        // logged.
        System.Type type = System.Type.GetType(scriptName);

        if (type != null)
        {
            go.AddComponent(type);
            var magic = go.GetComponent<BaseMagic>();
            magics.Add(magic);
            magic.magicData = data;
            return;
        }
        Debug.LogWarning("未找到脚本类：" + scriptName);
    }
}
