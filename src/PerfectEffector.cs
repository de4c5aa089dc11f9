/*
 * Grows the object to perfectEffectMaxSize over duration while fading its material, and destroys
 * the object when the scale tween ends.
 */
using DG.Tweening;
using UnityEngine;

public class PerfectEffector : MonoBehaviour {

    private Material mat;

    [SerializeField] Vector3 perfectEffectMaxSize = new Vector3(2.0f, 2.0f, 0.0f);
    [SerializeField] float duration = 0.5f;

    // Use this for initialization
    void Start() {
        this.mat = GetComponent<MeshRenderer>().material;
        this.transform.Rotate(new Vector3(90, 0, 0));

        this.transform.DOScale(perfectEffectMaxSize, this.duration).
            OnComplete(FinishAnimation);
    }

    // Update is called once per frame
    void Update() {
        float maxSize = this.perfectEffectMaxSize.x;
        // Alpha falls as the x scale grows: scale 0 gives 1, scale 1 of a max of 2 gives 0.5, and
        // full size gives 0.
        float tScale = (maxSize - this.transform.localScale.x) / maxSize;
        Vector4 Alpha = new Vector4(this.mat.color.r, this.mat.color.g, this.mat.color.b, tScale);
        this.mat.color = Alpha;
    }

    private void FinishAnimation() {
        Destroy(this.transform.gameObject);
    }
}
