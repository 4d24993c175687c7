/*
 * Exposes one static, writable tile size that any code can read or reassign.
 */
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MapTileData
{
    public static float tileSize = 0.32f;
}
