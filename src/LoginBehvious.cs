/*
 * On Awake, registers its game object in LoginManager under the object's own name.
 */
using UnityEngine;
using UnityEngine.Networking;
using XLua;
public class LoginBehvious : MonoBase
{
    void Awake()
    {
        LoginManager.GetInstance.RegistMember(this.name, transform.gameObject);
    }
}
