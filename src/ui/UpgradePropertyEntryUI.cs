/*
 * One row of the ship-upgrade list: it shows a property's image, lock state, level, cost and value
 * gain for the number of levels chosen by an optional multiplier selector. When the button is
 * pressed and credits suffice, it buys those levels through an UpgradeShipPropertyTransaction.
 * SetUpgradeType and SetMultiplicatorSelector fill the row, and Reset subscribes to the button,
 * property-upgrade and multiplier events once. Pool release or destruction unsubscribes. Each
 * frame Update recomputes the price to swap the button and credit sprites, and any upgrade or
 * multiplier change refreshes the whole row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using aldetor.config;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
    public class UpgradePropertyEntryUI : MonoBehaviour, IPoolingAware
    {
        /// <summary>
        /// Optional; while null, every price and purchase uses a single level.
        /// </summary>
        UpgradeMultiplierSelection multiplicator;
        public Image Image;
        public Highlight Highlight;
        public GameObject MultiplierUI;
        public GameObject LockedGroup;
        public GameObject UnlockedGroup;
        public Text Name;
        public LocalizableText LevelLabel;
        public Text StrengthLabel;
        public Text CostLabel;
        public TutorialAwareButton UpgradeButton;
        public Sprite ButtonImage;
        public Sprite BlockedButtonImage;
        public GameObject ButtonShine;
        public Image CreditsImage;
        public Sprite CreditsSprite;
        public Sprite BlockedCreditsSprite;
        // props
        public Text PropertyName;
        public Text PropertyValue;
        public Text PropertyIncrease;
        public LocalizableText UnlockText;

        ShipPropertyType type;
        /// <summary>
        /// Raised with true after a purchase and false when credits fall short; not raised at all
        /// inside an event level.
        /// </summary>
        public event System.Action<bool> Clicked;
        /// <summary>
        /// Guards Reset against subscribing the handlers twice; cleared again on release and on
        /// destroy.
        /// </summary>
        bool registeredToEvents = false;

        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// Maps the selector to a level count: 1, 10 or 100, or for Max the largest count whose
        /// cost the credits cover. Any other value gives 1, and Max never gives less than 1.
        /// </summary>
        private int getMultiplierFactor(UpgradeMultiplierSelection.MultiplierType _factor)
        {
            if (_factor == UpgradeMultiplierSelection.MultiplierType.Factor1)
            {
                return 1;
            }
            if (_factor == UpgradeMultiplierSelection.MultiplierType.Factor10)
            {
                return 10;
            }
            if (_factor == UpgradeMultiplierSelection.MultiplierType.Factor100)
            {
                return 100;
            }
            if (_factor == UpgradeMultiplierSelection.MultiplierType.Max)
            {
                // _leftoverBit is the count found so far and _value the step. An affordable step
                // is kept and retried; an unaffordable one is halved until it reaches zero, which
                // assumes cost rises with the count. If credits cover 130 levels: 100 fits, 200
                // fails, 150 fails, 125 fits, 137 and 131 fail, 128 fits, then 131 fails, 129 and
                // 130 fit, and 131 fails with step 1, ending at 130.
                double _leftoverBit = 0;
                double _value = 100;
                int _amount = 0;
                while (true)
                {
                    double _price = ShipManager.Instance.GetShipPropertyUpgradeCost(type, (int)_leftoverBit + (int)_value);
                    if (WalletManager.Instance.Credits >= _price)
                    {
                        _leftoverBit += _value;
                        _amount = (int)_leftoverBit;
                    }
                    else
                    {
                        _value = Mathf.FloorToInt((float)(_value / 2));
                    }
                    if (_value == 0)
                    {
                        break;
                    }
                }
                //did we leave some bits behind? add whats left!
                while (true)
                {
                    // Credits and cost are checked again one level at a time until the next level
                    // is unaffordable.
                    double _price = ShipManager.Instance.GetShipPropertyUpgradeCost(type, (int)_leftoverBit + 1);
                    if (WalletManager.Instance.Credits >= _price)
                    {
                        _leftoverBit++;
                        _amount = (int)_leftoverBit;
                    }
                    else
                    {
                        break;
                    }
                }
                // When not even one level is affordable, Max still reports 1, so the row prices a
                // single level and a press ends in Clicked(false).
                if (_amount == 0)
                {
                    _amount = 1;
                } 
                return _amount;
            }
            return 1;
        }

        void onUpgradeButton(TutorialAwareButton _btn)
        {
            // Inside an event level the press is ignored entirely, without a Clicked event.
            if (EventLevelContext.Instance != null)
            {
                return;
            }

            int _level = 1;
            if (multiplicator != null)
            {
                _level = getMultiplierFactor(multiplicator.Factor);
            }
            // The price is recomputed at press time from the current multiplier, so a Max count
            // reflects the credits held at that moment.
            double _price = ShipManager.Instance.GetShipPropertyUpgradeCost(type, _level);
            if (WalletManager.Instance.Credits >= _price)
            {
                UpgradeShipPropertyTransaction _transaction = new UpgradeShipPropertyTransaction(type, _level, _price, true);
                TransactionDBManager.Instance.ApplyTransaction(_transaction);
                
                Highlight.SetHighlight(true);

                if (Clicked != null)
                {
                    Clicked(true);
                }
            }
            else
            {
                if (Clicked != null)
                {
                    Clicked(false);
                }
            }
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            ShipManager.Instance.ShipPropertyUpgraded -= onPropertyUpgraded;
            UpgradeButton.Clicked -= onUpgradeButton;

            if (multiplicator != null)
            {
                multiplicator.MultiplicatorChanged -= onMultiplicatorChanged;
            }
            registeredToEvents = false;
        }

        /// <summary>
        /// Detaches from the button and the ShipManager singleton so its event stops calling into a
        /// destroyed row.
        /// </summary>
        void OnDestroy()
        {
            UpgradeButton.Clicked -= onUpgradeButton;
            ShipManager.Instance.ShipPropertyUpgraded -= onPropertyUpgraded;
            registeredToEvents = false;
        }

        public void Reset()
        {
            if (registeredToEvents == false)
            {
                UpgradeButton.Clicked += onUpgradeButton;
                ShipManager.Instance.ShipPropertyUpgraded += onPropertyUpgraded;

                // The multiplier handler is attached here only if a selector is already set when
                // Reset runs.
                if (multiplicator != null)
                {
                    multiplicator.MultiplicatorChanged += onMultiplicatorChanged;
                }

                registeredToEvents = true;
            }
        }

        void onPropertyUpgraded(ShipPropertyType _shipPropertyType)
        {
            updatePropertyData();
        }

        /// <summary>
        /// Runs the price check every frame, for Max the whole search, so the button follows credit
        /// changes that raise no event here. Unlike updatePropertyData, it also shows the blocked
        /// look inside an event level and toggles the shine.
        /// </summary>
        void Update()
        {
            int _level = 1;
            if (multiplicator != null)
            {
                _level = getMultiplierFactor(multiplicator.Factor);
            }
            double _price = ShipManager.Instance.GetShipPropertyUpgradeCost(type, _level);
            bool _inEvent = EventLevelContext.Instance != null;
            if (_price <= WalletManager.Instance.Credits && _inEvent == false)
            {
                UpgradeButton.Button.image.sprite = ButtonImage;
                CreditsImage.sprite = CreditsSprite;
                if (ButtonShine != null)
                {
                    ButtonShine.SetActive(true);
                }
            }
            else
            {
                UpgradeButton.Button.image.sprite = BlockedButtonImage;
                CreditsImage.sprite = BlockedCreditsSprite;
                if (ButtonShine != null)
                {
                    ButtonShine.SetActive(false);
                }
            }
        }

        public void SetUpgradeType(ShipPropertyType _type)
        {
            type = _type;
            // The multiplier UI appears only for non-Hull properties, and only when the
            // DamageDoubler premium boost is owned.
            MultiplierUI.SetActive(_type != ShipPropertyType.Hull && BoostManager.Instance.HasPremiumBoost(PermanentPremiumBoostType.DamageDoubler));
            updatePropertyData();

            TutorialAwareButton _btn = UpgradeButton.GetComponent<TutorialAwareButton>();
            if (_btn)
            {
                // The tutorial id is built from the upper-cased type name; for example, Hull gives
                // UPGRADE_HULL_BUTTON.
                _btn.SetTutorialId("UPGRADE_" + type.ToString().ToUpper() + "_BUTTON");
            }
        }

        public void SetMultiplicatorSelector(UpgradeMultiplierSelection _mult)
        {
            // Detaches from any previous selector so that only the current one triggers refreshes;
            // _mult itself must not be null.
            if (multiplicator != null)
            {
                multiplicator.MultiplicatorChanged -= onMultiplicatorChanged;
            }

            multiplicator = _mult;
            multiplicator.MultiplicatorChanged += onMultiplicatorChanged;
            updatePropertyData();
        }

        void onMultiplicatorChanged()
        {
            updatePropertyData();
        }

        void updatePropertyData()
        {
            int _level = 1;
            if (multiplicator != null)
            {
                _level = getMultiplierFactor(multiplicator.Factor);
                // The chosen factor is also handed to ShipManager, not only used for this row's
                // numbers.
                ShipManager.Instance.SetUpgradeFactor(multiplicator.Factor);
            }

            PlayerShipPropertyConfig _shipProperty = PlayerShipConfigManager.Instance.GetPropertyConfigByType(type);
            
            // Equal sectors count as unlocked; only a highest sector below UnlockSector shows the
            // locked group and unlock text.
            if (GameProgressManager.Instance.HighestSector >= _shipProperty.UnlockSector)
            {
                Image.sprite = _shipProperty.Image;
                LockedGroup.SetActive(false);
                UnlockedGroup.SetActive(true);
            }
            else
            {
                Image.sprite = _shipProperty.LockedImage;
                UnlockText.SetText(_shipProperty.UnlockSector);
                LockedGroup.SetActive(true);
                UnlockedGroup.SetActive(false);
            }

            Image _highlightImage = Highlight.GetComponent<Image>();
            if (_highlightImage != null)
            {
                _highlightImage.sprite = _shipProperty.Image;
            }

            Name.text = _shipProperty.Name.LocalizedText;

            int _currentLevel = ShipManager.Instance.GetLevel(type);
            // The label gets both the current level and the number of levels a press would add.
            LevelLabel.SetText(_currentLevel, _level);

            double _price = ShipManager.Instance.GetShipPropertyUpgradeCost(type, _level);
            CostLabel.text =  GameUtil.DoubleToFormatedString(_price, false);

            // Only the button sprite is set here, ignoring event levels; Update applies the full
            // check on the next frame.
            if (_price <= WalletManager.Instance.Credits)
            {
                UpgradeButton.Button.image.sprite = ButtonImage;
            }
            else
            {
                UpgradeButton.Button.image.sprite = BlockedButtonImage;
            }

            PropertyName.text = _shipProperty.PropertyName;
            StrengthLabel.text = _shipProperty.Description.LocalizedText;

            // Value and increase are both scaled by the same property boost; for a property not
            // yet unlocked they show dashes and an empty text.
            if (ShipManager.Instance.IsShipPropertyUnlocked(type))
            {
                PropertyValue.text = GameUtil.DoubleToFormatedString(
                    ShipManager.Instance.GetShipPropertyValue(type) *
                    ShipManager.Instance.GetShipPropertyBoost(type, true), false);

                PropertyIncrease.text = "+ " +
                        GameUtil.DoubleToFormatedString(
                            ShipManager.Instance.GetShipPropertyUpgradeIncrease(type, _level) *
                            ShipManager.Instance.GetShipPropertyBoost(type, true), false);
            }
            else
            {
                PropertyValue.text = "---";
                PropertyIncrease.text = string.Empty;
            }
        }
    }
}
