/*
 * Runs the hangar screen where the player picks a ship part and colour for each part type. Start
 * preloads every part icon and the material of each assigned part and colour through AssetCache;
 * only when loading finishes does it dress the preview ship, set the tab badges, build the list
 * for the selected tab and subscribe to UI events. Changing tab rebuilds a pooled list of
 * ShipPartEntryUI rows and eases the scroll view to the assigned part, while clicking an unlocked
 * row or a colour applies a transaction and updates the preview. Leaving by back or accept marks
 * new parts as seen, requests a priority save and push, then fades to the level state.
 */
using aldetor.config;
using aldetor.brabemex;
using aldetor.savegame;
using aldetor.transaction;
using aldetor.util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class HangarMenu : MonoBehaviour
    {
        public PulsingWarning NotUnlockedWarning;
        public ColorSelectionUI ColorSelection;
        public ShipPartTypeSelectionUI TypeSelection;
        public Prefetchable ShipPartEntry;
        public RectTransform Content;
        public ScrollRect ScrollRect;
        public Transform HighlighLayer;
        public TutorialAwareButton AcceptButton;

        // ship
        public HangarShip Ship;

        /// <summary>
        /// Pooled row objects currently placed under Content; clearAllEntires releases them and
        /// empties the list.
        /// </summary>
        private List<GameObject> currentEntries = new List<GameObject>();
        /// <summary>
        /// Running scroll animation, or null when idle; Update clears it once it reaches the end.
        /// </summary>
        private ValueEasing scrollEasing;

        private void Start()
        {
            // Frees unused cached assets before requesting the ones this screen needs.
            AssetCache.Instance.UnloadUnused();

            var refs = new List<IWeakReference>();

            // Casting Enum.GetValues visits every ShipPartType, including types that have no tab
            // in the type selection.
            foreach (ShipPartType type in (ShipPartType[])Enum.GetValues(typeof(ShipPartType)))
            {
                var parts = ShipPartManager.Instance.GetByType(type);
                for (int i = 0; i < parts.Count; i++)
                {
                    refs.Add(parts[i].PartIcon);
                }

                var selectedId = ShipManager.Instance.GetAssignedShipPart(type);
                var selectedPart = ShipPartManager.Instance.GetById(selectedId);

                if (selectedPart != null)
                {
                    var selectedColor = ShipManager.Instance.GetAssignedColorStyle(type);
                    // Only the material of the assigned colour is preloaded, not every colour the
                    // part offers.
                    var material = selectedPart.ColorMapping.GetMaterial(selectedColor);
                    refs.Add(material);
                }
            }

            // Everything that shows parts or reacts to input waits for this callback, so no
            // handler can run before the requested assets are in the cache.
            AssetCache.Instance.Ensure(refs, () =>
            {
                foreach (ShipPartType type in (ShipPartType[])Enum.GetValues(typeof(ShipPartType)))
                {
                    var selectedId = ShipManager.Instance.GetAssignedShipPart(type);
                    var selectedPart = ShipPartManager.Instance.GetById(selectedId);

                    if (selectedPart != null)
                    {
                        var selectedColor = ShipManager.Instance.GetAssignedColorStyle(type);
                        var _colorStyle = ShipPartManager.Instance.GetByStyle(selectedColor);

                        Ship.AssignPartAndColor(selectedPart, _colorStyle);
                    }
                }

                // Only the three types that have tab buttons get a badge.
                TypeSelection.SetNewBadge(ShipPartTypeSelectionUI.HangarMenuType.Cockpit, ShipPartManager.Instance.HasNewPart(ShipPartType.Cockpit));
                TypeSelection.SetNewBadge(ShipPartTypeSelectionUI.HangarMenuType.Jet, ShipPartManager.Instance.HasNewPart(ShipPartType.Jet));
                TypeSelection.SetNewBadge(ShipPartTypeSelectionUI.HangarMenuType.Wing, ShipPartManager.Instance.HasNewPart(ShipPartType.Wing));

                // Called directly because TypeSelection already picked its type in its Awake,
                // before this handler was subscribed, so that selection raised no event here.
                onSelectionChanged(TypeSelection.SelectedType);

                TypeSelection.SelectionChanged += onSelectionChanged;
                ColorSelection.ColorSelected += onColorSelected;
                AcceptButton.Clicked += onAcceptButton;
                Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

                CanvasFader.Instance.FadeToTransparent(0.5f, null);

                TutorialManager.Instance.TriggerTutorial();
            });			
		}

        /// <summary>
        /// The colour applies to the part type of the active tab; if the transaction cannot be
        /// applied, neither the saved assignment nor the preview changes.
        /// </summary>
        private void onColorSelected(ShipColorStyleConfig _shipColorStyleConfig)
        {
            ShipPartType partType = matchSelectionType(TypeSelection.SelectedType);

            var colorTransaction = new SelectShipPartTransaction();

            colorTransaction.SelectShipColor(partType, _shipColorStyleConfig.Style);

            if (TransactionDBManager.Instance.CanApply(colorTransaction))
            {
                TransactionDBManager.Instance.ApplyTransaction(colorTransaction);

                var selectedId = ShipManager.Instance.GetAssignedShipPart(partType);
                var selectedPart = ShipPartManager.Instance.GetById(selectedId);

                // The part is read back after applying, so the preview pairs the stored part with
                // the new colour.
                Ship.AssignPartAndColor(selectedPart, _shipColorStyleConfig);
            }
        }

        private void OnDestroy()
        {
            TypeSelection.SelectionChanged -= onSelectionChanged;
            ColorSelection.ColorSelected -= onColorSelected;
            AcceptButton.Clicked -= onAcceptButton;

            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        /// <summary>
        /// Gathers the new parts of the three tabbed types as part and tier pairs, and applies one
        /// mark transaction for each pair.
        /// </summary>
        private void discardNewMarkers()
        {
            var list = ShipPartManager.Instance.GetNewParts(ShipPartType.Cockpit);
            list.AddRange(ShipPartManager.Instance.GetNewParts(ShipPartType.Jet));
            list.AddRange(ShipPartManager.Instance.GetNewParts(ShipPartType.Wing));

            for (int i = 0; i < list.Count; i++)
            {
                var part = list[i].Key;
                var tier = list[i].Value;

                // Mark as seen because we will exit the ship hangar
                var transaction = new MarkShipPartTransaction(part.Id, tier);
                TransactionDBManager.Instance.ApplyTransaction(transaction);
            }
        }

        private void onBackButton()
        {
            discardNewMarkers();

            // A priority local save and a priority push are requested before the fade starts.
            SaveGameManager.Instance.NotifyPrioritySave();
            BrabeMexSavegameService.Instance.NotifyPriotiyPush();

            CanvasFader.Instance.FadeToBlack(0.5f, () =>
            {
                Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
            });
        }

        private void onAcceptButton(TutorialAwareButton _tutorialAwareButton)
        {
            discardNewMarkers();

            // Disabling the button stops a second click during the half-second fade from running
            // the exit again.
            AcceptButton.Button.interactable = false;

            SaveGameManager.Instance.NotifyPrioritySave();
            BrabeMexSavegameService.Instance.NotifyPriotiyPush();

            CanvasFader.Instance.FadeToBlack(0.5f, () =>
            {
                Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
            });
        }

        /// <summary>
        /// Maps a tab to its part type; Color, or any value not listed, falls back to Cockpit.
        /// </summary>
        private ShipPartType matchSelectionType(ShipPartTypeSelectionUI.HangarMenuType _type)
        {
            if (_type == ShipPartTypeSelectionUI.HangarMenuType.Cockpit) return ShipPartType.Cockpit;
            if (_type == ShipPartTypeSelectionUI.HangarMenuType.Jet) return ShipPartType.Jet;
            if (_type == ShipPartTypeSelectionUI.HangarMenuType.Wing) return ShipPartType.Wing;
            if (_type == ShipPartTypeSelectionUI.HangarMenuType.Trail) return ShipPartType.Trail;
            if (_type == ShipPartTypeSelectionUI.HangarMenuType.MG) return ShipPartType.MG;
            if (_type == ShipPartTypeSelectionUI.HangarMenuType.Missile) return ShipPartType.Missile;

            return ShipPartType.Cockpit;
		}

        /// <summary>
        /// Each row is unsubscribed before it goes back to the pool, so a reused row no longer
        /// calls into this menu.
        /// </summary>
        private void clearAllEntires()
        {
            for (int i = 0; i < currentEntries.Count; i++)
            {
                var entry = currentEntries[i].GetComponent<ShipPartEntryUI>();

                if (entry != null)
                {
                    entry.Clicked -= onShipPartEntryClicked;
                }

                PooledObjectManager.Instance.ReleaseObject(currentEntries[i]);
            }

            currentEntries.Clear();
        }

        /// <summary>
        /// Rebuilds the list for the chosen tab: releases the old rows, creates one row per part of
        /// the type, marks the row of the assigned part as selected, syncs the colour picker and
        /// scrolls to that row.
        /// </summary>
        private void onSelectionChanged(ShipPartTypeSelectionUI.HangarMenuType _hangarMenuType)
        {
            clearAllEntires();
			var type = matchSelectionType(_hangarMenuType);

			var parts = ShipPartManager.Instance.GetByType(type);

            for (int i = 0; i < parts.Count; i++)
            {
                var obj = PooledObjectManager.Instance.GetObject(ShipPartEntry);

                // Detaching first means the reattach appends the row as Content's last child even
                // if it was already under Content, so rows follow the order of the parts list;
                // false keeps local layout values.
                obj.transform.SetParent(null, false);
                obj.transform.SetParent(Content, false);

                var entryUI = obj.GetComponent<ShipPartEntryUI>();
                entryUI.SetConfig(parts[i]);

                entryUI.Clicked += onShipPartEntryClicked;

                currentEntries.Add(obj);
            }

            var selectedId = ShipManager.Instance.GetAssignedShipPart(type);
            // If no row matches the assigned id, index 0 stays, which scrolls to the top.
            int selectedIdx = 0;

            for (int i = 0; i < currentEntries.Count; i++)
            {
                var entry = currentEntries[i].GetComponent<ShipPartEntryUI>();

                if (entry != null)
                {
                    entry.SetSelected(entry.Config.Id == selectedId);

                    if (entry.Config.Id == selectedId)
                    {
                        selectedIdx = i;
					}
                }
            }

            ColorSelection.SelectColor(ShipManager.Instance.GetAssignedColorStyle(type), true);

            scrollToShipPart(selectedIdx);
        }

        /// <summary>
        /// Only a part whose tier 0 is unlocked by the collected fragments can be selected;
        /// otherwise the warning pulses and nothing else changes.
        /// </summary>
        private void onShipPartEntryClicked(ShipPartConfig _shipPartConfig)
        {
            var fragments = ShipManager.Instance.GetCollectedFragments(_shipPartConfig.Id);

            if (_shipPartConfig.Modifier.IsTierUnlocked(fragments, 0))
            {
                // apply selection transaction

                var transaction = new SelectShipPartTransaction();
                transaction.SelectShipPart(_shipPartConfig);

                TransactionDBManager.Instance.ApplyTransaction(transaction);

                // The part is marked seen only at its current tier, so reaching a higher tier
                // later can make it count as new again.
                var tier = _shipPartConfig.Modifier.GetTier(fragments);
                if (!ShipManager.Instance.HasSeenShipPart(_shipPartConfig.Id, tier))
                {
                    // Mark as seen
                    var markTransaction = new MarkShipPartTransaction(_shipPartConfig.Id, tier);
                    TransactionDBManager.Instance.ApplyTransaction(markTransaction);
                }

                // Refreshes the active tab's badge after the mark, since this part may have been
                // the last new one of its type.
                TypeSelection.SetNewBadge(TypeSelection.SelectedType, ShipPartManager.Instance.HasNewPart(_shipPartConfig.Type));

                // The part keeps the colour already assigned to its type.
                var assignedColor = ShipManager.Instance.GetAssignedColorStyle(_shipPartConfig.Type);
                var _colorStyle = ShipPartManager.Instance.GetByStyle(assignedColor);

                Ship.AssignPartAndColor(_shipPartConfig, _colorStyle);

                // select entry view
                for (int i = 0; i < currentEntries.Count; i++)
                {
                    var entry = currentEntries[i].GetComponent<ShipPartEntryUI>();

                    if (entry != null)
                    {
                        entry.SetSelected(entry.Config.Id == _shipPartConfig.Id);
                    }
                }
            }
            else
            {
                NotUnlockedWarning.Pulse();
            }
        }

        /// <summary>
        /// Turns a row index into a normalized vertical position where 1 is the top: with 5 rows,
        /// index 0 gives 1.0, index 2 gives 1 - 2/4 = 0.5 and index 4 gives 0. Max(1, ...) avoids
        /// dividing by zero, so with one row the result is 1.0.
        /// </summary>
        private void scrollToShipPart(int _idx)
        {
            if (currentEntries.Count > 0)
            {
                var pct = 1.0f - _idx / (float)Mathf.Max(1, currentEntries.Count - 1);

                // Eases from the current position over half a second; a new call replaces any
                // scroll still running.
                scrollEasing = new ValueEasing(ScrollRect.verticalNormalizedPosition, pct, 0.5f, SplineEasing.QuadInOut);
            }
        }

        /// <summary>
        /// Applies the scroll easing each frame and drops it once it ends, so manual scrolling is
        /// not overridden afterwards.
        /// </summary>
        private void Update()
        {
            if (scrollEasing != null)
            {
                scrollEasing.Increase(Time.deltaTime);

                ScrollRect.verticalNormalizedPosition = scrollEasing.Current;

                if (scrollEasing.EndReached)
                {
                    scrollEasing = null;
                }
            }
        }
	}
}
