/*
 * Mirrors the gem and coupon counts from game data into two text labels; both setters skip a label
 * that is not assigned, and GetGemCount reads the value back by parsing the gem label, or returns
 * 0 without it.
 */
using BestHTTP.Extensions;
using CodeStage.AntiCheat.ObscuredTypes;
using Snow.Utils;

using TMPro;

using UnityEngine;

using UnityEngine.UI;

namespace Snow.Main
{
	public class GemUI : Singleton<GemUI>
	{
		public TextMeshProUGUI GemCount;
		public TextMeshProUGUI CupponCount;
	
		private void Start()
		{
			SetGemCount(GameManager.Instance.GameData.gemCount);
			SetEggCount(GameManager.Instance.GameData.cupponCount);
		}

		public void SetGemCount(long count)
		{
			if (GemCount != null) {
				GemCount.text = count.ToString();
			}
		}

		public void SetEggCount(ObscuredInt count)
		{
			if (CupponCount != null) {
				CupponCount.text = count.ToString();
			}
		}

		public long GetGemCount()
		{
			if (GemCount != null) {
				// The long count comes back through ToInt32 on the displayed text.
				return GemCount.text.ToInt32();
			}
			return 0;
		}
	}
}
