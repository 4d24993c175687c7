using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "MaterialsDatabase", menuName = "Data/Materials Database")]
public class MaterialsDatabase : ScriptableObject
{
    [SerializeField] private List<MaterialData> datas = new List<MaterialData>();
    Dictionary<int, MaterialData> cache = new Dictionary<int, MaterialData>();
    public int Count => datas.Count;

    /// <summary>
    /// The cache is built on the first lookup, and it stamps ItemType on every entry so materials
    /// read here report as materials. An unknown id gives null.
    /// </summary>
    public MaterialData GetData(int id)
    {
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                datas[i].ItemType = BagItemType.Materail;
                cache[datas[i].Id] = datas[i];
            }
        }

        if (cache.ContainsKey(id))
        {
            return cache[id];
        }

        Debug.LogWarning($"MaterialsDatabase: ID {id} not found in database");
        return null;
    }

    public List<MaterialData> GetDatas()
    {
        datas.ForEach(item => { item.ItemType = BagItemType.Materail; });
        return datas;
    }

    /// <summary>
    /// The first material whose weapon shapes include shapeId; null when none has it.
    /// </summary>
    public MaterialData GetDataByShapId(int shapeId)
    {
        var data = datas.FirstOrDefault(x => x.WeaponShapeIds != null && x.WeaponShapeIds.Contains(shapeId));
        if (data != null)
        {
            data.ItemType = BagItemType.Materail;
        }
        return data;
    }

    /// <summary>
    /// Up to n random materials of the given quality and grade, leaving out excludeId; fewer come
    /// back when fewer match.
    /// </summary>
    public List<MaterialData> GetRandomNByQuality(int n, QualityType quality, int grade, int excludeId)
    {
        var randomDatas = datas.Where(x => x.Quality == quality && x.Grade == grade && x.Id != excludeId)
            .OrderBy(x => UnityEngine.Random.value).Take(n).ToList();
        randomDatas.ForEach(item => { item.ItemType = BagItemType.Materail; });
        return randomDatas;
    }
}
