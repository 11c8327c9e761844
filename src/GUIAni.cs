/*
 * Cycles an Image through a sprite sequence picked by anibz. Start loads the frames and a
 * per-frame delay, and Update adds up frame time and steps one frame each time the delay is
 * exceeded, wrapping back to the start.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;
[Hotfix]
public class GUIAni : MonoBehaviour
{
    public string anibz;
    Sprite[] anisprite;
    Image imgani;
    int i;
    float time = 0;
    float speed;



    // Use this for initialization
    void Start()
    {
        i = 0;
        imgani = GetComponent<Image>();
        if (anibz=="smile")
        {
            anisprite = new Sprite[3];
            speed = 0.382f;
            anisprite[0] = Resources.Load<Sprite>("UI/smile_loading");
            anisprite[1] = Resources.Load<Sprite>("UI/smile_loading01");
            anisprite[2] = Resources.Load<Sprite>("UI/smile_loading02");
            
        }
        if (anibz=="yiwa")
        {
            speed = 0.082f;
            anisprite = new Sprite[16];
            for (int j = 0; j < anisprite.Length; j++)
            {
                // Frame paths run UI/yiwa/1 to UI/yiwa/16, because j runs from 0 to 15.
                anisprite[j] = Resources.Load<Sprite>("UI/yiwa/"+(j+1));
            }
        }
    }

    void Update()
    {
        time += Time.deltaTime;
        if (time>speed)
        {
            // The index is incremented before the check, so the first tick shows frame 1 and frame
            // 0 appears only after a wrap. The time counter resets to 0 in both branches.
            i++;
            if (i==anisprite.Length)
            {
                i = 0;
                time = 0;
            }
            else
            {
                time = 0;
            }
            imgani.sprite = anisprite[i];
        }

    }
}
