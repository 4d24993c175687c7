/*
 * Creates countdown items from a prefab under the content transform and keeps the live ones in a
 * list, so InitData can destroy them all and RemoveItem can destroy one.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIItemTimerManager : MonoBehaviour {
    public void InitData() {
        foreach (UIItemTimer uiitemTimer in this.activeItems) {
            Object.Destroy(uiitemTimer.gameObject);
        }

        this.activeItems.Clear();
    }

    private void Start() {
    }

    private void Update() {
    }

    public UIItemTimer AddItem(Sprite sprite, float duration) {
        GameObject gameObject = Object.Instantiate(this.itemPrefab, this.content);
        gameObject.SetActive(true);
        UIItemTimer component = gameObject.GetComponent<UIItemTimer>();
        component.Init(sprite, duration);
        this.activeItems.Add(component);
        return component;
    }

    public void RemoveItem(UIItemTimer timer) {
        // Timers that were not created here, or were already removed, are ignored, so a second
        // remove does nothing.
        if (this.activeItems.Contains(timer)) {
            this.activeItems.Remove(timer);
            Object.Destroy(timer.gameObject);
        }
    }

    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private Transform content;
    private List<UIItemTimer> activeItems = new List<UIItemTimer>();
}
