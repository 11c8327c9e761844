/*
 * Spins its object around a logo anchor. Start picks the anchor from LoginManager's members
 * according to this object's name. Update rotates it two degrees per frame about the anchor's
 * reversed forward axis.
 */
using UnityEngine;
using UnityEngine.UI;
[XLua.Hotfix]
public class LoadAround : MonoBehaviour
{
    Transform around;
    // Use this for initialization
    void Start()
    {
        if(transform.name== "logo_loading")
        {
             around = LoginManager.GetInstance.Members["loadlogo"].transform;
        }
        else
        {
            around = LoginManager.GetInstance.Members["loadlogo1"].transform;
        }
        
    }
   
    // Update is called once per frame
    void Update()
    {
        transform.RotateAround(around.position, -around.forward, 2);
    }
}
