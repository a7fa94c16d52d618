/*
 * Three tab buttons switch the tech tree between its damage, defense and leadership categories,
 * and each tab has an animation shown while that category is researching. onShow subscribes the
 * button handlers and onHide removes them, so the two must be paired to avoid double
 * subscriptions. Clicking a button or calling SetTab records the tab, disables the active tab's
 * button and raises TabChanged.
 */
using System;
using UnityEngine;
using aldetor.config;
using aldetor.transaction;
using aldetor.transaction.db;

namespace aldetor.ui
{
	public class TechtreeTabsUI : MonoBehaviour
	{
		public enum SkilltreeTab
		{
			Damage,
			Defense,
			Leadership
		}
		
		public TutorialAwareButton DamageButton;
		public GameObject DamageResearchAnim;
		
		public TutorialAwareButton DefenseButton;
		public GameObject DefenseResearchAnim;
		
		public TutorialAwareButton LeadershipButton;
		public GameObject LeadershipResearchAnim;
		
		/// <summary>
		/// Raised on every SetTab call, even when the tab is unchanged.
		/// </summary>
		public event Action<SkilltreeTab> TabChanged;
		
		SkilltreeTab currentTab;
		public SkilltreeTab CurrentTab
		{
			get {return currentTab;}
		}
		
		
		public void onShow()
		{
			DamageButton.Clicked += OnDamageButton;
			DefenseButton.Clicked += OnDefenseButton;
			LeadershipButton.Clicked += OnLeadershipButton;

			updateAnimations();
		}
		
		public void onHide()
		{
			DamageButton.Clicked -= OnDamageButton;
			DefenseButton.Clicked -= OnDefenseButton;
			LeadershipButton.Clicked -= OnLeadershipButton;
		}

		/// <summary>
		/// Damage maps to the offense research category; each animation object is active only while
		/// its category reports research in progress.
		/// </summary>
		void updateAnimations()
		{
			Statistics statistics = TransactionDBManager.Instance.Statistics;

			DamageResearchAnim.SetActive(TechtreeManager.Instance.IsResearching(TechtreeEntryConfig.ResearchCategory.OffenseResearch, statistics));
			DefenseResearchAnim.SetActive(TechtreeManager.Instance.IsResearching(TechtreeEntryConfig.ResearchCategory.DefenseResearch, statistics));
			LeadershipResearchAnim.SetActive(TechtreeManager.Instance.IsResearching(TechtreeEntryConfig.ResearchCategory.LeadershipResearch, statistics));
		}
		
		
		//
		// value is set outside the ui
		//
		public void SetTab(SkilltreeTab _tab)
		{
			currentTab = _tab;
			
			DamageButton.Button.interactable = (currentTab != SkilltreeTab.Damage);
			DefenseButton.Button.interactable = (currentTab != SkilltreeTab.Defense);
			LeadershipButton.Button.interactable = (currentTab != SkilltreeTab.Leadership);
			
			if(TabChanged != null)
			{
				TabChanged(currentTab);
			}
		}

		/// <summary>
		/// Polls every frame, so the animations follow research starting or finishing without any
		/// event.
		/// </summary>
		void Update()
		{
			updateAnimations();
		}



		void OnLeadershipButton(TutorialAwareButton _tutorialAwareButton)
		{
			SetTab(SkilltreeTab.Leadership);
		}
		
		void OnDefenseButton(TutorialAwareButton _tutorialAwareButton)
		{
			SetTab(SkilltreeTab.Defense);
		}
		
		void OnDamageButton(TutorialAwareButton _tutorialAwareButton)
		{
			SetTab(SkilltreeTab.Damage);
		}
	}
}
