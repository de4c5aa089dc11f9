/*
 * Forwards this renderer's invisibility callback to the _parent object; parents without a handler
 * are ignored.
 */
using UnityEngine;

public class BlockDespawn : MonoBehaviour
{
    [SerializeField]
    private GameObject _parent;

    private void OnBecameInvisible()
    {
        _parent.SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
    }
}
