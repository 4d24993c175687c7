/*
 * Stores character data in a serialized list and looks it up by id through a dictionary built
 * lazily from that list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CharactersDatabase", menuName = "Data/Characters Database")]
public class CharactersDatabase : ScriptableObject
{
    [SerializeField]
    List<CharacterData> datas = new List<CharacterData>();

    private Dictionary<int, CharacterData> cache = new Dictionary<int, CharacterData>();
    public int Count => datas.Count;

    public CharacterData GetData(int id)
    {
        // Built once, on the first lookup; a duplicate Id keeps the later entry, and an unknown id
        // makes the dictionary indexer throw KeyNotFoundException.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Id] = datas[i];
            }
        }

        return cache[id];
    }

}
