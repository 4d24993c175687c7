/*
 * Fills the prop info panel with one of two layouts. Book props show a single book description
 * area. All other props show attribute and description texts along with the separator line.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAlbumPropInfo : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtAttr;
    [SerializeField] private TextMeshProUGUI txtDesc;
    [SerializeField] private TextMeshProUGUI txtBookDesc;
    [SerializeField] private Transform line;
    [SerializeField] private Transform sv1;
    [SerializeField] private Transform sv2;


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
        var md = Singleton<DataSource>.Instance.propsDatabase.GetData(id);
        // Book props hide the first scroll view, both texts and the separator line, then show the
        // second scroll view.
        if (AppData.IsBookId(id))
        {
            txtAttr.gameObject.SetActive(false);
            txtDesc.gameObject.SetActive(false);
            sv1.gameObject.SetActive(false);

            line.gameObject.SetActive(false);

            sv2.gameObject.SetActive(true);

            // Obtained books show their effect description. Unobtained books show a fixed prompt
            // text looked up by key.
            if (AppData.IsNoteObtained(id))
            {
                txtBookDesc.text = md.EffectDesc;
            }
            else
            {
                txtBookDesc.text = Singleton<DataSource>.Instance.promptsDatabase.GetData("未获得书籍").Content;
            }
        }
        else
        {
            txtAttr.gameObject.SetActive(true);
            txtDesc.gameObject.SetActive(true);
            sv1.gameObject.SetActive(true);

            line.gameObject.SetActive(true);

            sv2.gameObject.SetActive(false);

            txtAttr.text = md.EffectDesc;
            txtDesc.text = md.Desc;


            
        }
    }
}
