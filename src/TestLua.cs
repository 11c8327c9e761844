/*
 * On Start, AddNum stores 8 in C and logs C=8, and Hotfix lets xLua patch these methods.
 */
using UnityEngine;
using XLua;
[Hotfix]
public class TestLua : MonoBehaviour {

    private int A = 10;
    private int B = 20;
    private int C;


    // Use this for initialization
    void Start () {
        AddNum(8);
    }

    public void AddNum(int num)
    {
        C = num;
        Debug.Log("C=" + C);
    }

    
}
