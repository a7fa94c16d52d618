/*
 * Shows the wallet count of one consumable item and eases the number to the new total whenever the
 * wallet reports an inventory change. The optional button opens the shop of ShopType. Start and
 * Reset both read the count and register handlers, and OnDestroy and onObjectReleased unregister
 * them.
 */
using aldetor.config;
using aldetor.util;

using System;

using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
	public class ItemCountUI : MonoBehaviour {

		public WalletManager.ConsumableItemType Item;
		public Image ItemImage;
		public LocalizableText Text;
		public TutorialAwareButton Button;
		public ShopHelper.ShopType ShopType;

		private DoubleEasing easing;
		private double oldVal;

		/// <summary>
		/// Guards registerHandlers so that Start and Reset together never subscribe twice.
		/// </summary>
		private bool handlersRegistered;

		void Awake() {
		}

		private void setText(string _val) {
			// A text that contains the ##1## placeholder goes through SetText, and any other text
			// is overwritten whole.
			if (Text.text.Contains("##1##")) {
				Text.SetText(_val);
			} else {
				Text.text = _val;
			}
		}

		public void SetItemType(WalletManager.ConsumableItemType _type) {
			Item = _type;
			oldVal = WalletManager.Instance.GetItemCount(Item);
			setText(oldVal.DoubleToFormatedString());

			if (ItemImage != null) {
				ItemConfig config = ItemManager.Instance.GetConfigByType(_type);
				ItemImage.sprite = config.SmallImage;
			}
		}

		void Start() {
			oldVal = WalletManager.Instance.GetItemCount(Item);
			setText(oldVal.DoubleToFormatedString());
			registerHandlers();
		}

		void OnDestroy() {
			unregisterHandlers();
		}

		/// <summary>
		/// Starts from the value on screen, taking the current eased value if an easing is running,
		/// so rapid changes stay continuous. It then eases linearly to the new count, advanced by
		/// frame time in Update.
		/// </summary>
		void onInventoryChanged() {
			double val = oldVal;
			if (easing != null) {
				val = easing.Current;
			}
			easing = new DoubleEasing(val, WalletManager.Instance.GetItemCount(Item), 0.1f, SplineEasing.Linear);
		}

		void Update() {
			if (easing != null && !easing.EndReached) {
				easing.Increase(Time.deltaTime);
				setText(easing.Current.DoubleToFormatedString());
			}
		}

		public void onObjectReleased(GameObject _releasedObject) {
			unregisterHandlers();
		}

		public void Reset() {
			oldVal = WalletManager.Instance.GetItemCount(Item);
			setText(oldVal.DoubleToFormatedString());

			registerHandlers();
		}

		private void registerHandlers() {
			if (!handlersRegistered) {
				handlersRegistered = true;
				WalletManager.Instance.InventoryChanged += new Action(onInventoryChanged);
				if (Button != null) {
					Button.Clicked += new Action<TutorialAwareButton>(onButton);
				}
			}
		}

		private void unregisterHandlers() {
			WalletManager.Instance.InventoryChanged -= onInventoryChanged;
			handlersRegistered = false;
			if (Button != null) {
				Button.Clicked -= new Action<TutorialAwareButton>(onButton);
			}
		}

		private void onButton(TutorialAwareButton _btn) {
			ShopHelper.Instance.OpenShop(ShopType, "Mineral_Shop");
		}
	}
}
