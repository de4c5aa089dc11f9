/*
 * Contract for any UI piece that exposes Show and Hide, both without arguments or a result.
 */
using UnityEngine;
using DG.Tweening;
namespace Snow.Utils
{
    public interface IGameUI
    {
        void Show();
        void Hide();
    }
}
