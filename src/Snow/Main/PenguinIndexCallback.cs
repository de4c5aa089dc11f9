/*
 * One cell of the penguin picker: it shows a sprite and a selection highlight. Clicks go to
 * GameManager.OnSelectPenguin only when the cell was set up with hasItem true. SetActive shows the
 * highlight only on the cell whose id matches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Main
{
    public class PenguinIndexCallback : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        [SerializeField]
        private GameObject selectedImage;

        private string id;
        private bool canTouch;
        private bool selected;

        public void SetImage(string id, Sprite sprite, bool selected, bool hasItem = false)
        {
            this.id = id;
            // hasItem defaults to false, so cells set up without it ignore clicks.
            this.canTouch = hasItem;
            this.image.sprite = sprite;
            this.selectedImage.SetActive(selected);
        }

        public void OnClick()
        {
            if (canTouch)
            {
                GameManager.Instance.OnSelectPenguin(id);
            }
        }

        public void SetActive(string id)
        {
            this.selectedImage.SetActive(this.id == id);
        }
    }
}
