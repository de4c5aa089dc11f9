/*
 * Spins the penguin model about its own Y axis by one degree per frame while it is not being
 * dragged, and turns it by the horizontal pointer movement while it is. The spin coroutine ends
 * once a drag begins, so ending the drag starts a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PenguinModel : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {
    private bool isDragging = false;

    void OnEnable() {
        StartCoroutine(RotationLoop());
    }

    /// <summary>
    /// The flag is checked after each step, so a spin already waiting on its yield still turns once
    /// more after a drag begins, then the loop exits.
    /// </summary>
    private IEnumerator RotationLoop() {
        while (!isDragging) {
            yield return null;
            transform.Rotate(new Vector3(0, 1f, 0), Space.Self);
        }
    }

    /// <summary>
    /// The -0.5 factor maps pixels to degrees and reverses the direction: dragging 10 pixels right
    /// turns the model by -5 degrees.
    /// </summary>
    public void OnDrag(PointerEventData eventData) {
        // 드래그 이벤트 발생 시 모델을 회전
        transform.Rotate(new Vector3(0, eventData.delta.x * -0.5f, 0));
    }

    public void OnBeginDrag(PointerEventData eventData) {
        this.isDragging = true;
    }

    public void OnEndDrag(PointerEventData eventData) {
        this.isDragging = false;
        StartCoroutine(RotationLoop());
    }
}
