/*
 * Base component whose virtual start and stop hooks do nothing until overridden.
 */
using UnityEngine;

namespace Fensaro
{
    public class SpecialAction : MonoBehaviour
    {
        public virtual void StartAction() { }

        public virtual void StopAction() { }
    }
}
