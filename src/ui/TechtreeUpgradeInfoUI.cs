/*
 * Fills the upgrade info panel for one tech tree entry: image and name always, then either a
 * description or level info. Level info shows the level out of the maximum, the current stat value
 * and, below the last level, the value after the next upgrade. All values are formatted by
 * formatValue according to a value type.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using aldetor.transaction;
using aldetor.config;

namespace aldetor.ui
{
	public class TechtreeUpgradeInfoUI : MenuSubUI
	{
		public Image Image;
		public Text NameLabel;
		
		[Header("LevelInfo")]
		public GameObject LevelInfoUI;
		public LocalizableText LevelLabel;
		public LocalizableText CurrentVal;
		public LocalizableText NextInc;
		
		
		[Header("Description")]
		public GameObject DescriptionUI;
		public Text Description;
		
		
		#region MenuSubUI
		public override void onShow()
		{
		}
		
		public override void onHide()
		{
		}
		#endregion
		
		/// <summary>
		/// Adds a plus sign for zero and positive values and a unit suffix per type, dropping the
		/// fraction when rounding leaves a whole number; unlisted types return the bare number.
		/// </summary>
		string formatValue(TechtreeValueType _type, double _val)
		{
			string sign = string.Empty;
			
			if(_val >= 0)
			{
				sign = "+";
			}
			
			if(_type == TechtreeValueType.Percent)
			{
				// get value to 3 diget precission
				double val = Math.Round(_val * 1000.0) / 10.0;
				double diff = val - Math.Truncate(val);
				if(diff != 0)
				{
					return sign + val + "%";
				}
				else
				{
					return sign + Math.Truncate(val) + "%";
				}
			}
			else if(_type == TechtreeValueType.Seconds)
			{
				// 2 diget precission
				double val = Math.Round(_val * 100.0) / 100.0;
				double diff = val - Math.Truncate(val);
				if(diff != 0)
				{
					return sign + val + "s";
				}
				else
				{
					return sign + Math.Truncate(val) + "s";
				}
			}
			else if(_type == TechtreeValueType.Minutes)
			{
				// The input is in seconds; 90 becomes 1.5 and prints as +1.5min.
				_val /= 60.0;
				// 2 diget precission
				double val = Math.Round(_val * 100.0) / 100.0;
				double diff = val - Math.Truncate(val);
				if(diff != 0)
				{
					return sign + val + "min";
				}
				else
				{
					return sign + Math.Truncate(val) + "min";
				}
			}
			else if(_type == TechtreeValueType.Count)
			{
				return sign + _val;
			}
			
			return _val.ToString();
		}
		
		
		public void SetConfig(TechtreeEntryConfig _config)
		{
			AssetCache.Instance.EnsureSync(_config.Image);
			Image.sprite = AssetCache.Instance.GetObject<Sprite>(_config.Image);
			NameLabel.text = _config.Name.LocalizedText;
			
			LevelInfoUI.SetActive(!_config.HasDescription);
			DescriptionUI.SetActive(_config.HasDescription);

			if(_config.HasDescription)
			{
				Description.text = _config.Description.LocalizedText;
			}
			else
			{
				//
				// stats before (any) upgrade
				//
				int level = _config.GetLevel(TransactionDBManager.Instance.ShipData);
				int max = _config.Levels.Count;
				
				LevelLabel.SetText(level, max);

				double val = TechtreeManager.Instance.GetCurrentValue(_config.Type, TransactionDBManager.Instance.ShipData);
				
				CurrentVal.SetText(formatValue(_config.ValueType, val));
				
				NextInc.gameObject.SetActive(level < max);
				// check if next level is available
				if(level < max)
				{
					// get next level config
					TechtreeLevel data = _config.GetLevelData(level+1);
					double next = data.GetValue();
					
					// The next level's value is an increment added to the current value, formatted
					// with that level's own value type.
					NextInc.SetText(formatValue(data.ValueType, val + next));
				}
			}
		}
	}
}
