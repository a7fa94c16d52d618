/*
 * Moves the context's object along a spline through Points. Each update advances it by Speed times
 * the frame time, and the step finishes when the iterator reports the end. Loop decides whether
 * the iterator gets LoopIdx as its loop index or -1. OnDrawGizmo draws the same path in the
 * editor, treating Points as local to the given transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.statemachine
{
    public class MoveOnSplineCmd : IStateCmd
    {
        public event Action Finished;
        public StateCmdType Type { get { return StateCmdType.MoveOnSpline; } }

        public float Speed;
        /// <summary>
        /// Passed to LazySplineIterator together with a fixed 1f argument, both at run time and
        /// when drawing.
        /// </summary>
        public float Tau = 0.5f;
        public bool Loop;
        public int LoopIdx = 0;
        public List<Vector3> Points = new List<Vector3>();

        private StateMachineContext ctx;
        private LazySplineIterator splineIt;
        
        public void SetContext(StateMachineContext _ctx)
        {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            int loop = LoopIdx;
            if (!Loop) loop = -1;
            splineIt = new LazySplineIterator(Points, loop, 1f, Tau);
            // Places the object at the start of the path right away, before the first update moves
            // it.
            ctx.ApplyPosition(splineIt.Position, splineIt.Rotation);
        }

        public void OnUpdate(float _dt)
        {
            // Example: with Speed 4 and a 0.25 s frame, the iterator advances by 1 in that update.
            splineIt.Increase(Speed * _dt);
            ctx.ApplyPosition(splineIt.Position, splineIt.Rotation);
            // This step lasts over several updates, and Finished is raised from OnUpdate rather
            // than OnEnter.
            if (splineIt.EndReached && Finished != null) Finished();
        }

        public void OnKill()
        {
            
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
            // Always built with -1, so the gizmo draws the path without a loop even when Loop is
            // set.
            LazySplineIterator tmp = new LazySplineIterator(Points, -1, 1f, Tau);
            // Each point is rotated by the transform and then offset by its position to give a
            // world point.
            Vector3 last = _transform.rotation * tmp.Position + _transform.position;
            while (!tmp.EndReached)
            {
                // Samples the path in steps of 1 and joins consecutive samples with lines.
                // Selected paths are drawn in yellow.
                tmp.Increase(1f);
                Gizmos.color = new Color(60f / 255f, 130f / 255f, 130f / 255f);
                if (_selected) Gizmos.color = Color.yellow;
                Vector3 world = _transform.rotation * tmp.Position + _transform.position;
                Gizmos.DrawLine(last, world);
                last = world;
            }
        }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)Type);
            data.PushFloat(Speed);
            data.PushFloat(Tau);
            data.PushVectorList(Points);
            data.PushBool(Loop);
            data.PushInt(LoopIdx);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Speed = _data.ReadFloat();
            Tau = _data.ReadFloat();
            Points = _data.ReadVectorList();
            Loop = _data.ReadBool();
            LoopIdx = _data.ReadInt();
        }

        public IStateCmd Clone()
        {
            // Points is a List, so the clone shares the same list object; changing its contents
            // changes both commands.
            return new MoveOnSplineCmd()
            {
                Speed = Speed,
                Tau = Tau,
                Points = Points,
                Loop = Loop,
                LoopIdx = LoopIdx
            };
        }
    }
}
