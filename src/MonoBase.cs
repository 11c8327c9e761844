/*
 * MonoBehaviour subclass with no members, used as a common base class.
 */
using UnityEngine;

public class MonoBase : MonoBehaviour
{
}
