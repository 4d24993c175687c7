/*
 * Holds the PropData list and hands out props by id or as filtered, shuffled selections. GetData
 * builds an id dictionary on first use. Most queries stamp each returned prop with
 * BagItemType.Prop, and because the returned props are the database's own objects, the stamp lands
 * on the stored entries. The random pickers shuffle by sorting on UnityEngine.Random.value and
 * then take the first n, and when AppData.isDemo is set each filter also limits which ids qualify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "PropsDatabase", menuName = "Data/Props Database")]
public class PropsDatabase : ScriptableObject
{
    public List<PropData> datas = new List<PropData>();
    Dictionary<int, PropData> cache = new Dictionary<int, PropData>();
    public int Count => datas.Count;

    private void Awake()
    {
    }

    /// <summary>
    /// Ids 1000, 11 and 27 and any book id count as special; the random pickers skip them, while
    /// GetDatas lets book ids back in.
    /// </summary>
    private bool IsSpecailProp(PropData item)
    {
        if (item.Id == 1000 || item.Id == 11 || item.Id == 27 || AppData.IsBookId(item.Id))
        {
            return true;
        }

        return false;
    }
    public PropData GetData(int id)
    {
        // The dictionary is filled only while it is empty, so entries added to datas after the
        // first lookup are not seen. With duplicate ids the later entry wins, and an unknown id
        // throws KeyNotFoundException.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                datas[i].ItemType = BagItemType.Prop;
                cache[datas[i].Id] = datas[i];
            }
        }
        return cache[id];
    }

    public List<PropData> GetGMDatas(int n)
    {
        // Excludes only ids 1000 and 11, and in demo mode any blueprint passes whatever its id;
        // asking for more than match returns all matches.
        var randomDatas = datas.Where(x => x.Id != 1000 && x.Id != 11 &&
                ((!AppData.isDemo || x.Id <= 42) || x.IsBlueprint)).OrderBy(x => UnityEngine.Random.value).Take(n).ToList();
        randomDatas.ForEach(item => { item.ItemType = BagItemType.Prop; });
        return randomDatas;
    }

    public List<PropData> GetDatas()
    {
        var randomDatas = datas.Where(x => (!IsSpecailProp(x) || AppData.IsBookId(x.Id)) && (!AppData.isDemo || x.Id <= 42 || x.Id == 44 || x.Id == 58 || x.Id == 62)).ToList();
        randomDatas.ForEach(item => { item.ItemType = BagItemType.Prop; });
        return randomDatas;
    }
    
    public List<PropData> GetCraftItems()
    {
        // Unlike the other queries, this one does not set ItemType on its results.
        return datas.Where(x => x.PropCraftingDatas.Count > 0 && (!AppData.isDemo || x.Id <= 42 || x.Id == 44 || x.Id == 58 || x.Id == 62)).ToList();
    }

    public List<PropData> GetrPropsNoSuperWeaponRandomN(int n)
    {
        n = Mathf.Min(n, datas.Count);
        var randomDatas = datas.Where(item => !IsSpecailProp(item) && !item.IsBlueprint &&
                    item.PropType != PropType.SuperWeapon &&
                    (!AppData.isDemo || item.Id <= 42))
                .OrderBy(x => UnityEngine.Random.value).Take(n).ToList();
        randomDatas.ForEach(item => { item.ItemType = BagItemType.Prop; });
        return randomDatas;
    }

    public List<PropData> GetrPropsRandomN(int n)
    {
        n = Mathf.Min(n, datas.Count);
        var randomDatas = datas.Where(x => !IsSpecailProp(x) && !x.IsBlueprint 
            && (!AppData.isDemo || x.Id <= 42 || x.Id == 44 || x.Id == 58 || x.Id == 62))
            .OrderBy(x => UnityEngine.Random.value).Take(n).ToList();
        randomDatas.ForEach(item => { item.ItemType = BagItemType.Prop; });
        return randomDatas;
    }

    public List<PropData> GetrPropsBookN(int n)
    {
        n = Mathf.Min(n, datas.Count);
        var randomDatas = datas.Where(x => AppData.IsBookId(x.Id))
            .OrderBy(x => UnityEngine.Random.value).Take(n).ToList();
        randomDatas.ForEach(item => { item.ItemType = BagItemType.Prop; });
        return randomDatas;
    }

    public List<PropData> GetrBlueprintRandomN(int n)
    {
        n = Mathf.Min(n, datas.Count);
        // Blueprints only; in demo mode the id cap here is 505 rather than the 42 used for other
        // props.
        var randomData = datas.Where(item => item.IsBlueprint && (!AppData.isDemo || item.Id <= 505))
                .OrderBy(x => UnityEngine.Random.value).Take(n).ToList();
        randomData.ForEach(item => { item.ItemType = BagItemType.Prop; });
        return randomData;
    }
}
