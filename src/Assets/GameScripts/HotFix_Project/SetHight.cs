/*
 * Four buttons nudge the shared trackfix transform up or down along its local Y axis by 0.01 or
 * 0.05 units per click, each step adding to whatever offset is already there.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
public class SetHight:HFGenerateBase
{ 
    public override void Init()
    {
        // Extra data 0 to 3 map to +0.01, -0.01, +0.05 and -0.05, in that order.
        BaseMono.ExtralDatas[0].Target.GetComponent<Button>().onClick.AddListener(() => { HighAdd_1(); });
        BaseMono.ExtralDatas[1].Target.GetComponent<Button>().onClick.AddListener(() => { HighReduce_1(); });
        BaseMono.ExtralDatas[2].Target.GetComponent<Button>().onClick.AddListener(() => { HighAdd_5(); });
        BaseMono.ExtralDatas[3].Target.GetComponent<Button>().onClick.AddListener(() => { HighReduce_5(); });
    }
    public void HighAdd_1()
    {
        mStaticThings.I.trackfix.localPosition += new Vector3(0, 0.01f, 0);
    }
    public void HighReduce_1()
    {
        mStaticThings.I.trackfix.localPosition += new Vector3(0, -0.01f, 0);
    }
    public void HighAdd_5()
    {
        mStaticThings.I.trackfix.localPosition += new Vector3(0, 0.05f, 0);
    }

    public void HighReduce_5()
    {
        mStaticThings.I.trackfix.localPosition += new Vector3(0, -0.05f, 0);
    }
}
}
