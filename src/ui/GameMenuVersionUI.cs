/*
 * Rebuilds the version label every frame from the app version, build hash and latest live
 * transaction number. It then appends how far the server lags behind, or a connecting notice.
 */
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class GameMenuVersionUI : MonoBehaviour, IPoolingAware {
        public Text Version;

        public void onObjectReleased(GameObject _releasedObject) {
        }

        public void Reset() {
        }

        public void Update() {
            var version = "v" + Application.version + " - " + ClientInfoManager.Instance.BuildHash;
            Version.text = version + " " + TransactionDBManager.Instance.LatestLiveTransaction;

            if (BrabeMexGameDBService.Instance.HasReceivedLastServerTransaction) {
                // For example, live 120 and server 117 shows "(Not synced: 3)".
                Version.text += " (Not synced: " + (TransactionDBManager.Instance.LatestLiveTransaction - BrabeMexGameDBService.Instance.LastServerTransaction) + ")";
            } else {
                Version.text += " (Connecting...)";
            }
        }
    }
}
