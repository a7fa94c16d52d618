/*
 * Holds an ordered list of state machine commands and converts it to and from a list of
 * SerializableData records around Unity serialization. Before serialization each command writes
 * its own record. After deserialization, each record's leading type number picks a fresh command
 * object, which then reads the rest of the record. Clone and the type and weak reference queries
 * walk the live Commands list, so they see only what OnAfterDeserialize rebuilt or what was added
 * to it directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.statemachine
{
    /// <summary>
    /// Both subclasses add no members and inherit all list behaviour unchanged.
    /// </summary>
    [System.Serializable]
    public class ProjectileWeaponStateCmdList : StateCmdList { }

    [System.Serializable]
    public class LaserWeaponStateCmdList : StateCmdList { }
    
    [System.Serializable]
    public class StateCmdList : UnityEngine.ISerializationCallbackReceiver, IHasWeakReference
    {
        public int DataVersion;
        public List<IStateCmd> Commands = new List<IStateCmd>();
        public List<SerializableData> SerializedCommands = new List<SerializableData>();

        /// <summary>
        /// Maps a stored type number to a new, empty command of that type; the command's fields are
        /// filled later by its Deserialize. A type with no branch here yields null, and
        /// OnAfterDeserialize then drops that record.
        /// </summary>
        private IStateCmd lookupStateCmd (StateCmdType _type)
        {
            if (_type == StateCmdType.Wait) { return new WaitCmd(); }
            if (_type == StateCmdType.MoveOnSpline) { return new MoveOnSplineCmd(); }
            if (_type == StateCmdType.Spawn) { return new SpawnCmd(); }
            if (_type == StateCmdType.TweenTo) { return new TweenToCmd(); }
            if (_type == StateCmdType.TutorialPopup) { return new TutorialPopupCmd(); }
            if (_type == StateCmdType.ChangeGameState) { return new ChangeGameStateCmd(); }
            if (_type == StateCmdType.HighlightObject) { return new HighlightObjectCmd(); }
            if (_type == StateCmdType.PlayerAction) { return new PlayerActionCmd(); }
            if (_type == StateCmdType.SetTutorial) { return new SetTutorialCmd(); }
            if (_type == StateCmdType.HighlightUI) { return new HighlightUICmd(); }
            if (_type == StateCmdType.ActivateUI) { return new ActivateUICmd(); }
            if (_type == StateCmdType.BlockButtons) { return new BlockButtonsCmd(); }
            if (_type == StateCmdType.UnblockButtons) { return new UnblockButtonsCmd(); }
            if (_type == StateCmdType.TriggerGroup) { return new TriggerGroupCmd(); }
            if (_type == StateCmdType.WaitForButton) { return new WaitForButtonCmd(); }
            if (_type == StateCmdType.WaitForCondition) { return new WaitForConditionCmd(); }
            if (_type == StateCmdType.TrackEvent) { return new TrackEventCmd(); }
            if (_type == StateCmdType.Label) { return new LabelCmd(); }
            if (_type == StateCmdType.Jump) { return new JumpCmd(); }
            if (_type == StateCmdType.AssignAbility) { return new AssignAbilityCmd(); }
            if (_type == StateCmdType.TriggerAnimator) { return new TriggerAnimatorCmd(); }
            if (_type == StateCmdType.LaunchProjectile) { return new LaunchProjectileCmd(); }
            if (_type == StateCmdType.SpawnSubCommandGroup) { return new SpawnSubCommandGroupCmd(); }
            if (_type == StateCmdType.WaitForSubCommandGroup) { return new WaitForSubCommandGroupCmd(); }
            if (_type == StateCmdType.BossAction) { return new BossActionCmd(); }
            if (_type == StateCmdType.LaserBeam) { return new LaserBeamCmd(); }
            if (_type == StateCmdType.ContextVariable) { return new ContextVariableCmd(); }
            if (_type == StateCmdType.SelfDestruct) { return new SelfDestructCmd(); }
            if (_type == StateCmdType.Signal) { return new SignalCmd(); }
            if (_type == StateCmdType.WaitForSignal) { return new WaitForSignalCmd(); }
            if (_type == StateCmdType.Wallet) { return new WalletCmd(); }
            if (_type == StateCmdType.Camera) { return new CameraCmd(); }
            if (_type == StateCmdType.Notification) { return new NotificationCmd(); }
            if (_type == StateCmdType.WaitForNextFrame) { return new WaitForNextFrameCmd(); }
            if (_type == StateCmdType.GrayOut) { return new aldetor.config.GrayOutCmd(); }

            return null;
        }

        public void OnBeforeSerialize ()
        {
            // Records are rebuilt from scratch on every pass, so the two lists stay the same
            // length and order.
            SerializedCommands.Clear();

            for (int i = 0; i < Commands.Count; i++)
            {
                SerializableData commandData = Commands[i].Serialize();
                SerializedCommands.Add(commandData);
            }
        }

        public void OnAfterDeserialize ()
        {
            // The live list is rebuilt entirely from the records, replacing any commands held
            // before.
            Commands.Clear();

            for (int i = 0; i < SerializedCommands.Count; i++)
            {
                SerializableData commandData = SerializedCommands[i];
                // The reader is moved back to the start because the same record may have been read
                // in an earlier pass. The first value read must be the type number that each
                // Serialize pushes first.
                commandData.ResetReader();

                StateCmdType type = (StateCmdType)commandData.ReadInt();
                IStateCmd cmd = lookupStateCmd(type);
                if (cmd != null)
                {
                    cmd.Deserialize(commandData);
                    Commands.Add(cmd);
                }
            }
        }

        /// <summary>
        /// Each entry is produced by that command's own Clone, so how much the copy shares with the
        /// original depends on each command.
        /// </summary>
        public List<IStateCmd> Clone ()
        {
            List<IStateCmd> res = new List<IStateCmd>();

            for (int i = 0; i < Commands.Count; i++)
            {
                res.Add(Commands[i].Clone());
            }

            return res;
        }

        /// <summary>
        /// Returns the commands that are of type T, in list order, or an empty list when none
        /// match.
        /// </summary>
        public List<T> GetCommands<T>() where T : class
        {
            List<T> res = new List<T>();

            for (int i = 0; i < Commands.Count; i++)
            {
                if (Commands[i] is T)
                {
                    res.Add((T)Commands[i]);
                }
            }

            return res;
        }

        /// <summary>
        /// Gathers the weak references of every command that exposes any, concatenated in command
        /// order; commands without IHasWeakReference add nothing.
        /// </summary>
        public List<IWeakReference> GetWeakReferences()
        {
            List<IWeakReference> res = new List<IWeakReference>();

            for (int i = 0; i < Commands.Count; i++)
            {
                if (Commands[i] is IHasWeakReference)
                {
                    res.AddRange(((IHasWeakReference)Commands[i]).GetWeakReferences());
                }
            }

            return res;
        }
    }
}
