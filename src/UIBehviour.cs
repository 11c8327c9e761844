/*
 * Registers its GameObject with UIManager under its own name on Awake.
 */
using UnityEngine;
using XLua;

public class UIBehviour : MonoBase {

    void Awake()
    {
        UIManager.GetInstance.RegistMember(this.name, this.transform.gameObject);
    }


}
