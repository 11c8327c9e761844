/*
 * A dialog component whose bz value, read once when it starts, decides whether the yes/no buttons
 * appear. With bz 1, they are wired to ComPort's static handlers, which run whatever callbacks are
 * pending.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
public class Notices : MonoBase
{

    public ushort bz;
    public Button shi, fou, queren;
    public Text content;

    private static UnityEngine.Events.UnityAction ec;
    private static UnityEngine.Events.UnityAction ed;

    void Start()
    {
        if (bz == 0)
        {
            shi.gameObject.SetActive(false);
            fou.gameObject.SetActive(false);

        }
        else if (bz == 1)
        {
            shi.gameObject.SetActive(true);
            fou.gameObject.SetActive(true);
            // Listeners are added only in Start, so each button gets one listener for the
            // component's lifetime.
            shi.onClick.AddListener(ComPort.CloseNoticestrue);
            fou.onClick.AddListener(ComPort.CloseNoticesfalse);

        }
    }

}
