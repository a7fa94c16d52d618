/*
 * Plays the conversion animation for a chosen source mineral and shows the source and destination
 * sprites. SetSourceMineral stores the source and derives the destination from MineralLUT.
 * StartAnim begins a three-step sequence that Update advances once the current clip stops: the
 * default clip, then the clip for the source mineral, then the reset clip, after which the stored
 * callback runs once. Calls to StartAnim while a sequence is running are ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ResourceConverterAnimUI : MonoBehaviour
	{
		public Animation AnimationComp;
		public AnimationClip Default;
		public AnimationClip Reset;
		public AnimationClip RadogenDust;
		public AnimationClip RadogenShard;
		public AnimationClip GradonDust;
		public AnimationClip GradonShard;
		public AnimationClip BeriumDust;
		public AnimationClip BeriumShard;

		public Image SourceMineral;
		public Image DestinationMineral;

		private WalletManager.ConsumableItemType sourceType;
		private State state;
		private System.Action callback;

		public WalletManager.ConsumableItemType SourceType
		{
			get { return sourceType;}
		}

		/// <summary>
		/// Follows the dust to shard to core chain in MineralLUT; a type with no entry, such as a
		/// core, gives None.
		/// </summary>
		public WalletManager.ConsumableItemType DestinationType
		{
			get {
				if (MineralLUT.ContainsKey(sourceType))
				{
					return MineralLUT[sourceType];
				}
				
				return WalletManager.ConsumableItemType.None;
			}
		}

		/// <summary>
		/// Steps of the animation sequence; None means idle and is the only state in which
		/// StartAnim accepts a new run.
		/// </summary>
		public enum State
		{
			None,
			DefaultAnim,
			SpecificAnim,
			Reset
		}

		/// <summary>
		/// Each dust maps to its shard and each shard to its core within the same mineral, and None
		/// maps to None.
		/// </summary>
		static private Dictionary<WalletManager.ConsumableItemType, WalletManager.ConsumableItemType> MineralLUT = new Dictionary<WalletManager.ConsumableItemType, WalletManager.ConsumableItemType>()
		{
			{WalletManager.ConsumableItemType.None, WalletManager.ConsumableItemType.None},
			{WalletManager.ConsumableItemType.Radogen_Dust, WalletManager.ConsumableItemType.Radogen_Shard},
			{WalletManager.ConsumableItemType.Radogen_Shard, WalletManager.ConsumableItemType.Radogen_Core},
			{WalletManager.ConsumableItemType.Gradon_Dust, WalletManager.ConsumableItemType.Gradon_Shard},
			{WalletManager.ConsumableItemType.Gradon_Shard, WalletManager.ConsumableItemType.Gradon_Core},
			{WalletManager.ConsumableItemType.Berium_Dust, WalletManager.ConsumableItemType.Berium_Shard},
			{WalletManager.ConsumableItemType.Berium_Shard, WalletManager.ConsumableItemType.Berium_Core}
		};

		public void SetSourceMineral(WalletManager.ConsumableItemType _type)
		{
			sourceType = _type;
			// None hides the source image; any other type shows the sprite from its item config.
			if (_type == WalletManager.ConsumableItemType.None)
			{
				SourceMineral.gameObject.SetActive(false);
			}
			else
			{
				var c = ItemManager.Instance.GetConfigByType(_type);
				SourceMineral.gameObject.SetActive(true);
				SourceMineral.sprite = c.Image;
				var i = WalletManager.Instance.GetItemCount(_type);
			}

			if (MineralLUT.ContainsKey(_type))
			{
				setDestinationMineral(MineralLUT[_type]);
			}
			else
			{
				setDestinationMineral(WalletManager.ConsumableItemType.None);
			}
			
		}

		void setDestinationMineral(WalletManager.ConsumableItemType _type)
		{
			if (_type == WalletManager.ConsumableItemType.None)
			{
				DestinationMineral.gameObject.SetActive(false);
			}
			else
			{
				var c = ItemManager.Instance.GetConfigByType(_type);
				DestinationMineral.gameObject.SetActive(true);
				DestinationMineral.sprite = c.Image;
			}
		}

		public void StartAnim(System.Action _callback)
		{
			// A call made while busy is dropped together with its callback, so that callback never
			// runs.
			if (state == State.None)
			{
				AnimationComp.Play(Default.name);
				state = State.DefaultAnim;
				callback = _callback;
			}
		}

		/// <summary>
		/// If the source has no matching clip (None or a core), nothing starts, the component is
		/// not playing on the next Update, and the sequence goes straight to the reset clip.
		/// </summary>
		private void playSpecificAnim()
		{
			state = State.SpecificAnim;
			if (sourceType == WalletManager.ConsumableItemType.Radogen_Dust)
			{
				AnimationComp.Play(RadogenDust.name);
			}

			if (sourceType == WalletManager.ConsumableItemType.Radogen_Shard)
			{
				AnimationComp.Play(RadogenShard.name);
			}

			if (sourceType == WalletManager.ConsumableItemType.Gradon_Dust)
			{
				AnimationComp.Play(GradonDust.name);
			}

			if (sourceType == WalletManager.ConsumableItemType.Gradon_Shard)
			{
				AnimationComp.Play(GradonShard.name);
			}

			if (sourceType == WalletManager.ConsumableItemType.Berium_Dust)
			{
				AnimationComp.Play(BeriumDust.name);
			}

			if (sourceType == WalletManager.ConsumableItemType.Berium_Shard)
			{
				AnimationComp.Play(BeriumShard.name);
			}
		}

		private void Update()
		{
			if (state != State.None)
			{
				// Progress is polled each frame, so each step starts only after the previous clip
				// has finished playing.
				if (AnimationComp.isPlaying == false)
				{
					if (state == State.DefaultAnim)
					{
						playSpecificAnim();
					}
					else if (state == State.SpecificAnim)
					{
						state = State.Reset;
						AnimationComp.Play(Reset.name);
					}
					else if (state == State.Reset)
					{
						state = State.None;
						if (callback != null)
						{
							// The callback is cleared before it is invoked, so it runs once and
							// may start a new sequence itself, since state is already None.
							var action = callback;
							callback = null;
							action();
						}
					}
				}
			}
		}
	}
}
