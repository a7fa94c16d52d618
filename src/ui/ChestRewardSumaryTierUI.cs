/*
 * Represents one summary tier row and forwards counts, particle spawning and show or hide to its
 * three mineral widgets, in the order Radogen, Gradon, Berium.
 */
using UnityEngine;

using aldetor.config;

namespace aldetor.ui {
	public class ChestRewardSumaryTierUI : MenuSubUI {
		
		public ChestRewardMineralUI Radogen;
		public ChestRewardMineralUI Gradon;
		public ChestRewardMineralUI Berium;
		
		public void SetData(int _radogen, int _gradon, int _berium) {
			Radogen.SetCount(_radogen);
			Gradon.SetCount(_gradon);
			Berium.SetCount(_berium);
		}
		
		public void SpawnParticles() {
			Radogen.SpawnParticles();
			Gradon.SpawnParticles();
			Berium.SpawnParticles();
		}
		
		public override void onShow() {
			Radogen.onShow();
			Gradon.onShow();
			Berium.onShow();
		}
		
		public override void onHide() {
			Radogen.onHide();
			Gradon.onHide();
			Berium.onHide();
		}
	}
}
