/*
 * Registers its game object with BuildingObstacleRegistry when enabled during a battle and
 * unregisters it on disable, doing nothing if no registry instance exists.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class BuildingObstacleSync : MonoBehaviour
{
    private void OnEnable()
    {
        if (!AppData.isInBattle)
        {
            return;
        }

        BuildingObstacleRegistry.Instance?.Register(gameObject);
    }

    private void OnDisable()
    {
        BuildingObstacleRegistry.Instance?.Unregister(gameObject);
    }
}
