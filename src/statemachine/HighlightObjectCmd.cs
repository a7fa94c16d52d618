/*
 * Shows or removes a tutorial marker over a named scene object, as one step of a state machine.
 * When Highlight is set, doHighlight looks the name up among enemies first and flying chests
 * second, instantiates the Marker prefab, registers it with the in-game UI and stores it in the
 * shared context under "OBJECT_HIGHLIGHT". When Highlight is clear, it reads that stored marker
 * back, fades it out and destroys it. A highlight step and a later unhighlight step share nothing
 * but that context key, so both must run against the same context. The action runs on enter and
 * again on kill.
 */
using System;
using UnityEngine;
using aldetor.ui;
using aldetor.config;

namespace aldetor.statemachine
{
    public class HighlightObjectCmd : IStateCmd
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.HighlightObject; } }

        public TutorialTargetMarker Marker;
        public string TargetName;
        public bool Highlight;

        /// <summary>
        /// Set by SetContext and read by doHighlight, so SetContext must be called before OnEnter
        /// or OnKill.
        /// </summary>
        private StateMachineContext context;

        public void SetContext(StateMachineContext _ctx) 
        {
            context = _ctx;
        }

        private void doHighlight()
        {
            if (Highlight)
            {
                Enemy 
                target = EnemyManager.Instance.GetByName(TargetName);
                if (target != null)
                {
                    GameObject obj = GameObject.Instantiate(Marker.gameObject, Vector3.zero, Quaternion.identity);
                    InGameUIController.Instance.AddTargetMarker(obj.transform);
                    TutorialTargetMarker marker = obj.GetComponent<TutorialTargetMarker>();
                    marker.SetTarget(target.transform);
                    context.StoreInContext("OBJECT_HIGHLIGHT", marker);
                }
                else
                {
                    // Reached only when no enemy has the name. The chest registry may be absent,
                    // so its instance is checked before the lookup. If neither lookup finds
                    // anything, no marker is created and nothing is stored.
                    Chest ch = null;
                    if(FlyingChestContext.Instance!=null)
                         ch =  FlyingChestContext.Instance.GetByName(TargetName);
                    if (ch != null)
                    {
                        GameObject obj = GameObject.Instantiate(Marker.gameObject, Vector3.zero, Quaternion.identity);
                        InGameUIController.Instance.AddTargetMarker(obj.transform);
                        TutorialTargetMarker marker = obj.GetComponent<TutorialTargetMarker>();
                        marker.SetTarget(ch.transform);
                        context.StoreInContext("OBJECT_HIGHLIGHT", marker);
                    }
                }
            }
            else
            {
                TutorialTargetMarker targetMarker = context.GetFromContext("OBJECT_HIGHLIGHT") as TutorialTargetMarker;
                // Unity's object-to-bool test is false both for a missing entry and for a marker
                // whose object has already been destroyed.
                if (targetMarker)
                {
                    // Destruction waits for the fade callback, so the marker stays visible until
                    // the fade ends.
                    targetMarker.FadeOut(() => {
                        GameObject.Destroy(targetMarker.gameObject);
                    });
                }
            }
        }

        public void OnEnter() 
        {
            doHighlight();
            // Raised right after the action, so the step takes no time.
            if (Finished != null) Finished();
        }

        public void OnUpdate(float _dt) 
        {

        }

        public void OnKill() 
        {
            // Repeats the same highlight or removal when the state machine is killed.
            doHighlight();
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            // The version 1 layout is the type int, the marker prefab, the target name and the
            // highlight flag. Deserialize reads the last three in this order and does not read the
            // type.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            data.PushGameObject(Marker);
            data.PushString(TargetName);
            data.PushBool(Highlight);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Marker = (TutorialTargetMarker)_data.ReadGameObject();
            TargetName = _data.ReadString();
            Highlight = _data.ReadBool();
        }

        public IStateCmd Clone()
        {
            return new HighlightObjectCmd()
            {
                Marker = Marker,
                TargetName = TargetName,
                Highlight = Highlight
            };
        }
    }
}
