using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAlbumBuildingInfo : MonoBehaviour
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
        // Only Desc is shown, in txtAttr. A literal backslash-n from the data is turned into a
        // real line break.
        var md = Singleton<DataSource>.Instance.buildingsDatabase.GetData(id);
      
        string desc = md.Desc;
        desc = desc.Replace(@"\n", "\n");
        txtAttr.text = desc;
       
    }
}
