/*
 * Fills a list with one text line per craftable item from the props database, each reading
 * "Material*count + Material*count = Result". It closes the top UI on the first key press. The
 * lines are built once in Start, not refreshed on later openings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISynthPrompt : UISingleton<UISynthPrompt> {
    [SerializeField]
    private GameObject itemPrefab;

    [SerializeField]
    private Transform content;

    private void Start() {
        PropsDatabase db = DataSource.Instance.propsDatabase;
        var items = db.GetCraftItems();

        foreach (var item in items) {
            List<PropCraftingData> mats = item.PropCraftingDatas;
            String mat = "";

            var proxy = Instantiate(itemPrefab, content);
            proxy.SetActive(true);

            foreach (PropCraftingData mat2 in mats) {
                var mat2Data = db.GetData(mat2.MaterailId);
                mat += mat2Data.Name + "*" + mat2.Num + " + ";
            }

            // Removes the trailing " + " (three characters) left by the last material before the
            // result name is appended.
            mat = mat.Substring(0, mat.Length - 3);
            mat = mat + " = " + item.Name;

            proxy.transform.GetComponent<TMPro.TextMeshProUGUI>().text = mat;
        }
    }

    private void Update() {
        if (Input.anyKeyDown) {
            UIManager.Instance.CloseTopUI();
        }
    }
}
