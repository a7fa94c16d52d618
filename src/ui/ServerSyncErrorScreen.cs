/*
 * Blocking error screen shown when syncing with the server fails. Show sets the game's time factor
 * to zero. The restore button stores SYNC_AUTH as SESSIONID in InterSceneContext and switches the
 * lifecycle to SyncDown. The support button opens a prefilled support mail. Init subscribes the
 * two buttons, and onObjectReleased, which OnDestroy also calls, unsubscribes them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using aldetor.brabemex;
using aldetor.util;

namespace aldetor.ui
{
    public class ServerSyncErrorScreen : IScreen, IPoolingAware
    {
        public TutorialAwareButton RestoreButton;
        public TutorialAwareButton SupportButton;

        public void onObjectReleased(GameObject _releasedObject)
        {
            RestoreButton.Clicked -= onRestoreButton;
            SupportButton.Clicked -= onSupportButton;
        }

        public void Reset()
        {
        }

        private void OnDestroy()
        {
            onObjectReleased(null);
        }
        private void Start()
        {

        }

        //Update is called once per frame
        private void Update()
        {

        }

        public override void Init(object _data)
        {
            RestoreButton.Clicked += onRestoreButton;
            SupportButton.Clicked += onSupportButton;
        }

        private void onSupportButton(TutorialAwareButton _tutorialAwareButton)
        {
            string email = "support@studio.example";
            string subject = "Idle Space Sync Error";

            // The player's handle is added to the subject only when one exists.
            if (BrabeMexUserService.Instance.HasHandle)
            {
                subject += " " + BrabeMexUserService.Instance.UserHandle;
            }

            // EscapeURL encodes spaces as plus signs, which a mailto subject does not read as
            // spaces, so they are replaced with %20.
            string escape = WWW.EscapeURL(subject).Replace("+", "%20");

            Application.OpenURL("mailto:" + email + "?subject=" + escape);
        }

        private void onRestoreButton(TutorialAwareButton _tutorialAwareButton)
        {
            // The context value is set before the state switch, so it is already in place when
            // SyncDown begins.
            InterSceneContext.Instance.Set("SYNC_AUTH", "SESSIONID");
            Lifecycle.Instance.switchState(Lifecycle.LifecycleState.SyncDown);
        }

        public override void Show(bool _firstTime)
        {
            // Stops game time while the error is shown; nothing in this screen sets the factor
            // back.
            TimeManager.Instance.SetTimeFactor(0.0f);
        }

        public override void FadeIn(Action _callback)
        {
            _callback();
        }

        public override void FadeOut(Action _callback)
        {
            _callback();
        }

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }

    }

}
