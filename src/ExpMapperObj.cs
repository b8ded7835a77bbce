/*
 * One row of the mapping list, with a label, two play buttons and a shape dropdown. Start hooks
 * this class's own empty handlers, while PanelExpMappingView adds the listeners that do the work.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpMapperObj : MonoBehaviour
{
    public Button btnPlay1;
    public Button btnPlay2;
    public Text textExp;
    public Dropdown dpShape;


    void Start()
    {
        btnPlay1.onClick.AddListener(OnBtnPlay1Click);
        btnPlay2.onClick.AddListener(OnBtnPlay2Click);
        dpShape.onValueChanged.AddListener(OnDpShapeSelectChanged);
    }

    public void InitMapperObj()
    {

    }

    public void OnBtnPlay1Click()
    {

    }

    public void OnBtnPlay2Click()
    {

    }

    /// <summary>
    /// 选择改变
    /// </summary>
    public void OnDpShapeSelectChanged(int idnex)
    {

    }
}
