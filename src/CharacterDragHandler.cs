/*
 * Forwards UI drag events on this object to a PenguinModel found under the serialized
 * _currentPenguin. OnBeginDrag chooses the model once per drag and stores it in
 * _currentPenguinModel. OnDrag and OnEndDrag reuse that choice and do nothing when no model was
 * found.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] GameObject _currentPenguin;

    PenguinModel _currentPenguinModel;

    public void OnBeginDrag(PointerEventData eventData)
    {
        //드래그 시작했을 때
        _currentPenguinModel = null;
        var model = _currentPenguin.transform.Find("penguin");
        if (model != null && model.gameObject.activeSelf)
        {
            _currentPenguinModel = model.GetComponent<PenguinModel>();
        }
        else
        {
            // The Gacha path is tried only when the top-level "penguin" child is missing or
            // inactive.
            var gacha = _currentPenguin.transform.Find("Gacha");
            if (gacha.gameObject.activeSelf)
            {
                var penguin = gacha.transform.Find("Penguin");
                if (penguin != null)
                {
                    _currentPenguinModel = penguin.GetComponent<PenguinModel>();
                }
            }
        }

        if (_currentPenguinModel != null)
        {
            _currentPenguinModel.OnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_currentPenguinModel != null)
        {
            _currentPenguinModel.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (_currentPenguinModel != null)
        {
            _currentPenguinModel.OnEndDrag(eventData);
        }
    }
}
