/*
 * Animates pooled "Fish" images from the "FishPool" pool with DOTween, shows a "+count" text that
 * fades in and then out, and finally deactivates this GameObject. Both coroutines end with an
 * immediate yield break, so the setup runs entirely within StartCoroutine and the tweens keep
 * running on their own. Fish are hidden with SetActive(false) when their flight ends.
 */
using PathologicalGames;
using Snow.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Snow.Main;

public class GemEffect : Singleton<GemEffect> {
    /// <summary>
    /// Sets how many fish ShowFullSize spawns, whatever count string it is given.
    /// </summary>
    [SerializeField] int fishCount;

    [SerializeField] TextMeshProUGUI fishString;

    public IEnumerator ShowFullSize(string count) {
        this.fishString.enabled = true;
        this.fishString.SetText("+" + count);
        // A zero-length fade hides the text at once, so the later fade to 1 can reveal it.
        this.fishString.DOFade(0.0f, 0.0f);
        var pool = PoolManager.Pools["FishPool"];
        var prefab = pool.prefabs["Fish"];
        for (int i = 0; i < this.fishCount; i++) {
            // Each fish gets a random anchored position in a 700 by 1000 box centred on its
            // anchor.
            Vector2 position = new Vector2(UnityEngine.Random.Range(-350f, 350f), UnityEngine.Random.Range(-500f, 500f));
            var clone = pool.Spawn(prefab, Vector3.zero, Quaternion.identity);
            clone.GetComponent<RectTransform>().anchoredPosition = position;
            clone.localScale = Vector3.zero;

            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(Random.Range(0.0f, 0.1f));
            // The elastic ease makes each fish overshoot as it grows to full size over 1.5 s.
            sequence.Append(clone.DOScale(1.0f, 1.5f).SetEase(Ease.OutElastic, 2.5f, 0.0f));
            sequence.AppendInterval(Random.Range(0.0f, 0.2f));
            sequence.AppendCallback(delegate() {
                clone.GetComponent<Image>().DOFade(0.0f, 0.2f); // Fade Out
                clone.DOBlendableLocalMoveBy(new Vector3(0.0f, Random.Range(-400, -200)), 0.2f).SetEase(Ease.InSine).OnComplete(delegate () {
                    clone.gameObject.SetActive(false); // Return Stock
                });
            });

            // A text sequence is created on each loop pass, so fishCount identical fades and
            // deactivate callbacks are queued. The text shows at 1.8 s and has faded out by 3.0 s,
            // when the object is deactivated.
            Sequence insetSequence = DOTween.Sequence();
            insetSequence.AppendInterval(1.8f);
            insetSequence.Append(this.fishString.DOFade(1.0f, 0.3f));
            insetSequence.AppendInterval(0.7f);
            insetSequence.Append(this.fishString.DOFade(0.0f, 0.2f));
            insetSequence.AppendCallback(delegate () {
                this.gameObject.SetActive(false);
            });
        }
        yield break;
    }

    public IEnumerator ShowMiniSize(int count, RectTransform startPosition, RectTransform finalPosition, bool showText = true, UIController.OnAnimationCompleted onAnimationCompleted = null) {
        this.fishString.enabled = true;
        this.fishString.SetText("+" + count);
        this.fishString.DOFade(0.0f, 0.0f);
        var pool = PoolManager.Pools["FishPool"];
        var prefab = pool.prefabs["Fish"];

        // Only the number of spawned fish is capped here; the text was already set from the full
        // count, so a count of 250 shows "+250" but spawns 100 fish.
        if (count > 100) {
            count = 100;
        }

        // The target is the world position shifted by half the rect's width and height. For
        // example, position (500, 300) with a 200 by 100 rect sends the fish to (400, 250).
        var finalPosi = new Vector3(finalPosition.position.x - finalPosition.rect.width / 2, finalPosition.position.y - finalPosition.rect.height / 2, 0.0f);
        for (int i = 0; i < count; i++) {
            // Each fish starts at a random point within 20 units of startPosition's anchored
            // position on each axis.
            Vector2 position = new Vector2(Random.Range(startPosition.anchoredPosition.x - 20, startPosition.anchoredPosition.x + 20),
                                           Random.Range(startPosition.anchoredPosition.y - 20, startPosition.anchoredPosition.y + 20));
            var clone = pool.Spawn(prefab, Vector3.zero, Quaternion.identity);
            clone.GetComponent<RectTransform>().anchoredPosition = position;
            clone.localScale = Vector3.zero;

            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(Random.Range(0.0f, 0.1f));
            sequence.Append(clone.DOScale(1.0f, 0.5f));
            sequence.AppendInterval(Random.Range(0.0f, 0.2f));
            sequence.AppendCallback(delegate () {
                clone.DOMove(finalPosi, 0.7f).SetEase(Ease.InSine).OnComplete(delegate () {
                    clone.gameObject.SetActive(false); // Return Stock
                });
            });
        }

        // With showText, the text appears at 0.8 s and is gone by 1.6 s; without it, the same 1.6
        // s passes silently. The longest fish flight takes 0.1 + 0.5 + 0.2 + 0.7 = 1.5 s, so it
        // ends before the callback runs.
        Sequence insetSequence = DOTween.Sequence();
        insetSequence.AppendInterval(0.8f);
        if (showText) {
            insetSequence.Append(this.fishString.DOFade(1.0f, 0.3f));
            insetSequence.AppendInterval(0.3f);
            insetSequence.Append(this.fishString.DOFade(0.0f, 0.2f));
        } else {
            insetSequence.AppendInterval(0.8f);
        }
        insetSequence.AppendCallback(delegate () {
            if (onAnimationCompleted != null) {
                onAnimationCompleted();
            }
            this.gameObject.SetActive(false);
        });
        yield break;
    }
}
