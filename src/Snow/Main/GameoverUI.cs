/*
 * Builds and animates the game-over screen: Show activates the panel, fills the score labels
 * through UIController, staggers the buttons up from below the screen, starts a looping blink on
 * the tap-to-again image and starts the ShowSlider coroutine. ShowSlider animates a bonus gauge
 * from the stored bonus points toward those points plus this round's score, then awards gems and
 * resets the points when the gauge reaches BonusCount. ShowNewRecordBonus grants a one-time gem
 * reward equal to the gap between the two score labels. Hide locks input and slides the panel
 * off-screen before deactivating it.
 */
using System;
using System.Collections;
using BestHTTP.Extensions;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Snow.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Main
{
	public class GameoverUI : Singleton<GameoverUI>, IGameUI
	{
		public GameObject GameOverPanel;
		public GameObject GameOverRewardObejct;
		public GameObject  NewRecordInGOGO;
		public GameObject  BestScoreInGOGO;
		public TextMeshProUGUI NewRecordInGOText;
		public TextMeshProUGUI BestScoreInGOText;
		public GameObject[] GameOverButtonUIArray;
		public GameObject TapToAgainGO;
		public Button RestartButton;
		public Image BlockTouchImage;

		public int CurrentPoint { get; set; }
		/// <summary>
		/// One-shot switch read by ShowSlider: it must be set true before Show for the gauge to
		/// animate, and ShowSlider clears it so the gauge and the bonus-point update run once per
		/// setting.
		/// </summary>
		public bool ShowSlide { private get; set; }

		public Image CurrentPointIndex;
		public Image BackGroundBarImage;
		public Image BounsBarImage;
		public GameObject NewRecordBouns;

		/// <summary>
		/// Off-screen Y taken from UIController; buttons are placed 110 units below it before
		/// sliding up.
		/// </summary>
		private float _invisibleUnderHeight;
		/// <summary>
		/// Points needed to fill the gauge; reaching it pays BounsGem gems.
		/// </summary>
		public int BonusCount = 1000;
		public int BounsGem = 100;

		private readonly float _buttonsFinalHeightGameOver = -414;

		protected override void Awake()
		{
			base.Awake();
			// UIController.Instance must already exist when this Awake runs.
			_invisibleUnderHeight = UIController.Instance.InvisibleUnderHeight;
		}
		
		public void Show()
		{
			GameOverPanel.SetActive(true);
			UIController.Instance.ShowScore(NewRecordInGOGO, BestScoreInGOGO, NewRecordInGOText, BestScoreInGOText);

			RestartButton.interactable = true;
			BlockTouchImage.raycastTarget = false;
			GameOverRewardObejct.SetActive(true);

			for (var i = 0; i < GameOverButtonUIArray.Length; i++)
			{
				var gameObjectUI = GameOverButtonUIArray[i];
				var phase = gameObjectUI.GetComponent<RectTransform>().anchoredPosition;

				// Each button restarts from below the screen, then tweens to -414; the duration
				// grows by 0.05s per index, so with UIMoveDuration 0.3 button 0 takes 0.3s and
				// button 3 takes 0.45s.
				phase.y = _invisibleUnderHeight - 110;
				gameObjectUI.GetComponent<RectTransform>().anchoredPosition = phase;
				gameObjectUI.GetComponent<RectTransform>().DOAnchorPosY(_buttonsFinalHeightGameOver, UIController.Instance.UIMoveDuration + i * 0.05f);
			}
			ShowTapToAgain();
			GameOverPanel.GetComponent<RectTransform>().DOAnchorPosY(0F, 0.2f);
            
			UIController.Instance.ShowScore(NewRecordInGOGO, BestScoreInGOGO, NewRecordInGOText, BestScoreInGOText);

			// Granted only when the new-record label is showing, more than one round has been
			// played, and the newRecordBonus flag is still unset.
			if (NewRecordInGOGO.activeSelf && GameManager.Instance.GameData.roundsPlayed > 1 && !GameManager.Instance.GameData.newRecordBonus) {
				ShowNewRecordBonus();
			}
			// Index 3 must exist in GameOverButtonUIArray; the null check only covers an empty
			// slot.
			var shareGO = GameOverButtonUIArray[3];
			if (shareGO != null) {
				var buttonEffect = shareGO.GetComponent<ButtonEffect>();
				if (buttonEffect != null) {
					buttonEffect.Show(false);
				}
			}
			StartCoroutine(ShowSlider());
		}

		public void Hide()
		{
			// Turning raycastTarget on lets the blocking image swallow taps while the panel slides
			// away.
			BlockTouchImage.raycastTarget = true;
			RestartButton.interactable = false;

			// The panel is deactivated only in OnComplete, after the 0.1s slide.
			GameOverPanel.GetComponent<RectTransform>().DOAnchorPosY(-Screen.height, 0.1f).OnComplete(() => {
				GameOverPanel.SetActive(false);
			});
		}

		IEnumerator ShowSlider()
		{
			if (!ShowSlide) {
				yield break;
			}
			ShowSlide = false;

			ObscuredInt currentBounsPoint = GameManager.Instance.GameData.bounsPoint;
			int gamePoint = GameManager.Instance.Score;
			
			// Example: BonusCount 1000 and 400 stored points give ratio 0.4; values above 1 are
			// clamped so the bar never overfills.
			float ratio = (float)(int)currentBounsPoint / BonusCount;

			if (ratio > 1.0f) {
				ratio = 1.0f;
			}
			BounsBarImage.fillAmount = ratio;
			BackGroundBarImage.fillAmount = 1 - ratio;
			
			Rect rect = BounsBarImage.GetPixelAdjustedRect(); 
			Sprite sprite = BounsBarImage.sprite; 
			// With no sprite the UVs are zero, so both marker positions come out as -375 and the
			// loop below does not run, but the points are still added.
			Vector4 vector4 = (sprite == null) ? Vector4.zero : UnityEngine.Sprites.DataUtility.GetOuterUV(sprite); 
			float uvLeft = vector4.x; 
			float uvRight = vector4.z; 
			float fillEnd = (uvRight - uvLeft) * ratio + uvLeft; 
	       		
			var width = fillEnd * rect.width; 
			var sliderIndex = CurrentPointIndex.GetComponent<RectTransform>();
			var pos = sliderIndex.anchoredPosition;
			// The marker X is the filled width shifted left by a fixed 375 units.
			pos.x = width - 375;
			sliderIndex.anchoredPosition = pos;
			
			float finalRatio = (float)((int)currentBounsPoint + gamePoint) / BonusCount;
			if (finalRatio > 1.0f) {
				finalRatio = 1.0f;
			}
			float finalFillEnd = (uvRight - uvLeft) * finalRatio + uvLeft; 
			
			width = finalFillEnd * rect.width; 
			Vector2 finalPosition = new Vector2(width - 375, pos.y);
			
			float gap = finalPosition.x - pos.x;
			float gapRatio = finalRatio - ratio;
			
			// The marker moves gap units per second, so the animation lasts about one second; when
			// the round scored 0 the positions match and the loop is skipped.
			while (finalPosition.x > pos.x) {
				pos.x += gap * Time.deltaTime;
				sliderIndex.anchoredPosition = pos;
				BounsBarImage.fillAmount += gapRatio * Time.deltaTime;
				BackGroundBarImage.fillAmount -= gapRatio * Time.deltaTime;
				
				// Once the bar is full the marker snaps to its final X, which ends the loop.
				if (BounsBarImage.fillAmount >= 1.0f) {
					pos.x = finalPosition.x;
					sliderIndex.anchoredPosition = pos;
				}
				yield return null;
			}
			
			currentBounsPoint += gamePoint;

			// Example: 800 stored plus 300 scored gives 1100, which pays BounsGem gems and stores
			// 0, not the 100 above BonusCount.
			if (currentBounsPoint >= BonusCount)
			{
				UIController.Instance.ShowGemAnimation(1, BounsGem, sliderIndex);
				GameManager.Instance.UpdateGemCount(BounsGem);
				currentBounsPoint = 0;
				StatApiHandler.GaugeBonus();
			}

			GameManager.Instance.UpdateBonusCount(currentBounsPoint);
		}

		private void ShowTapToAgain()
		{
			FadeInTapToAgain();
		}
        
		private void FadeInTapToAgain()
		{
			// Fade-in and fade-out start each other on completion, looping every 1.4s; the ids let
			// DOTween.Kill stop the loop by id.
			TapToAgainGO.GetComponent<Image>().DOFade(1.0f, 0.7f).OnComplete(FadeOutTapToAgain).SetId("FadeIn");
		}

		private void FadeOutTapToAgain()
		{
			TapToAgainGO.GetComponent<Image>().DOFade(0.0f, 0.7f).OnComplete(FadeInTapToAgain).SetId("FadeOut");
		}
		
		private void ShowNewRecordBonus() {
			try {
				// ToInt32 on label text; any exception in this block only logs both label texts.
				var newRecord = NewRecordInGOText.text.ToInt32();
				var bestScore = BestScoreInGOText.text.ToInt32();
				// Example: labels 250 and 180 give a bonus of 70 gems.
				var bonus = Math.Abs(newRecord - bestScore);
				
				NewRecordBouns.SetActive(true);
				var textMesh = NewRecordBouns.GetComponent<TextMeshProUGUI>();
				textMesh.text = "+" + bonus;
				// Makes the label transparent at once, before the sequence shows it.
				textMesh.DOFade(0, 0);
				
				// Animation
				var sequence = DOTween.Sequence();
				sequence.Append(textMesh.DOFade(1, 0));
				sequence.AppendCallback(() => {
					UIController.Instance.ShowGemAnimation(1, bonus, textMesh.rectTransform, () => {
						NewRecordBouns.SetActive(false);
						GameManager.Instance.UpdateGemCount(bonus);
						// Gems are added and the flag set only when the gem animation completes,
						// and the flag stops Show from granting this bonus again.
						GameManager.Instance.GameData.newRecordBonus = true;
					}, false);
				});
			}catch (Exception) {
				Debug.LogError("ShowNewRecordBonus : " + NewRecordInGOText.text + ", " + BestScoreInGOText.text);
			}
		}
	}
}
