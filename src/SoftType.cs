/*
 * Displays the category name that SoftList assigns right after instantiating it.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

public class SoftType : MonoBase {

    public string typename;
    public Text softnametext;

	// Use this for initialization
	void Start () {
        this.softnametext.text = this.typename;
	}
	
}
