/*
 * Fills the material info panel. It writes one bonus line per entry into the attribute text and
 * shows the material's description.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAlbumMaterialInfo : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtAttr;
    [SerializeField] private TextMeshProUGUI txtDesc;

    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

  

    public void UpdateData(int id)
    {
        var md = Singleton<DataSource>.Instance.materialsDatabase.GetData(id);
        string prop = "";
        // Each line reads "affix name:value". The value is formatted as a percentage or as an
        // integer depending on the affix's bonus type. An empty bonus list leaves the attribute
        // text blank.
        foreach (var bonus in md.BonusList)
        {
            var data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(bonus.Type);
            if (data.BonusType == AffixesBonusType.percent)
                prop = prop + data.Name + ":" +
                       AppData.ToPercentString(bonus.Bonus, true, "") + "\n";
            else
                prop = prop + data.Name + ":" +
                       AppData.ToIntString(bonus.Bonus, true, "") + "\n";
        }

        txtAttr.text = prop;
        txtDesc.text = md.Desc;
    }
}
