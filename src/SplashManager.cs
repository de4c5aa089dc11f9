/*
 * Shows a splash while scene 1 loads in the background and SocialLogin initializes. PlaySplash
 * holds scene activation back, shows the splash for splashTime, and on Korean systems fades to a
 * second image with localized text. It then waits until localization is ready and _successApi is
 * set before activating the scene. The flag is set either by the login callback, whatever its
 * result, or by WaitForResponse: after five seconds when a network is reachable, or at once when
 * it is not.
 */
using System.Collections;
using DG.Tweening;
using Snow.User;
using Snow.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashManager : MonoBehaviour
{
    [SerializeField] public Image image;
    [SerializeField] public float splashTime = 2f;

    [SerializeField] private Sprite wwfSprite;

    [SerializeField] public float wwfTime = 2f;

    [SerializeField] private Image wwfText;

    [SerializeField] public Sprite[] wwfTextSprites;

    private int _language;

    private bool _successApi;

    private Coroutine _waitCoroutine;

    private void Awake()
    {
        // Other languages keep 0, so wwfTextSprites needs at least three entries: 0 default, 1
        // Korean, 2 Japanese.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Korean:
                _language = 1;
                break;
            case SystemLanguage.Japanese:
                _language = 2;
                break;
        }

        wwfText.sprite = wwfTextSprites[_language];
    }

    // Start is called before the first frame update
    private void Start()
    {
        StartCoroutine(PlaySplash());
    }


    IEnumerator PlaySplash()
    {
        yield return null;

        SocialLogin.Instance.OnCompleteLogin += OnCompleted;

        // Started before Init so that a login completing during Init finds _waitCoroutine already
        // set and can stop it.
        _waitCoroutine = StartCoroutine(WaitForResponse(5));
        SocialLogin.Instance.Init();

        var asyncOp = SceneManager.LoadSceneAsync(1);
        // Loading continues, but the scene switches only once this is set true at the end.
        asyncOp.allowSceneActivation = false;

        yield return new WaitForSeconds(splashTime);

        // Only Korean systems see the second image and text, though Awake also picks a Japanese
        // sprite.
        if (_language == 1)
        {
            image
                .DOFade(0.0f, 0.1f)
                .OnComplete(() =>
                {
                    image.sprite = wwfSprite;
                    image.DOFade(1.0f, 0.2f);
                    wwfText.DOFade(1.0f, 0.2f);
                });

            yield return new WaitForSeconds(wwfTime);
        }

        while (!LocalizationManager.instance.GetIsReady() || !_successApi)
            yield return null;

        SocialLogin.Instance.Unsubscribe(OnCompleted);

        asyncOp.allowSceneActivation = true;
    }

    void OnCompleted(bool success)
    {
        // Set whatever the login result, so a failed login still lets the splash finish.
        _successApi = true;

        if (_waitCoroutine != null)
            StopCoroutine(_waitCoroutine);
    }

    IEnumerator WaitForResponse(int time)
    {
        // When unreachable, the flag is set at once rather than after the timeout.
        var availableNetwork = Application.internetReachability != NetworkReachability.NotReachable;

        if (availableNetwork)
        {
            WaitForSeconds delay = new WaitForSeconds(time);
            yield return delay;
        }

        _successApi = true;
    }
}
