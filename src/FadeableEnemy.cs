/*
 * Fades an enemy's meshes out by swapping each renderer to a fading variant of its material and
 * writing a per-renderer alpha every frame, then restores the default material on Reset. Awake
 * fixes the renderer list and builds a parallel array with one material id per renderer, taken
 * from its current shared material. FadeOut, Update and Reset all index both by the same position,
 * so the list must not change after Awake. FadeOut starts the easing and stores a callback, Update
 * advances it and fires the callback once at the end, and Reset cancels any fade in progress.
 */
using System;
using aldetor.util;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
    public class FadeableEnemy : MonoBehaviour, IPoolingAware
    {
        private int[] materialIds;

        public bool AllMeshRenderer = true;
        public List<MeshRenderer> MeshRenderer = new List<MeshRenderer>();

        void Awake()
        {
            // When AllMeshRenderer is set, any renderers assigned in the inspector are discarded
            // and replaced by every MeshRenderer in this object and its children.
            if (AllMeshRenderer)
            {
                MeshRenderer.Clear();
                MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
                for (int i=0; i<renderers.Length; ++i)
                {
                    MeshRenderer.Add(renderers[i]);
                }
            }

            // materialIds[i] belongs to MeshRenderer[i]; the ids come from the materials present
            // at Awake, before any swap to a fading material.
            materialIds = new int[MeshRenderer.Count];
            for (int i=0; i<MeshRenderer.Count; ++i)
            {
                materialIds[i] = ShaderManager.Instance.GetEnemyMaterialId(MeshRenderer[i].sharedMaterial);
            }
        }

        private ValueEasing alphaEasing;
        private Action alphaFadeEndedCallback;
        private MaterialPropertyBlock alphaBlock = new MaterialPropertyBlock();

        public void FadeOut(Action _callback)
        {
            if (MeshRenderer != null)
            {
                for (int i=0; i<MeshRenderer.Count; ++i)
                {
                    Material m = ShaderManager.Instance.GetEnemyFadingMaterial(materialIds[i]);
                    MeshRenderer[i].sharedMaterial = m;
                    // The swap uses sharedMaterial, so no per-renderer copy is made here. Alpha is
                    // written per renderer through a property block, not to the shared material.
                    alphaBlock.SetFloat(ShaderManager.AlphaId, 1f);
                    MeshRenderer[i].SetPropertyBlock(alphaBlock);
                }

                // Alpha starts at 1 to match the value just written; Update writes the easing's
                // Current each frame until EndReached. A second FadeOut during a fade replaces
                // both the easing and the stored callback, so the earlier callback is never
                // called.
                alphaEasing = new ValueEasing(1, 0f, 0.5f, SplineEasing.Linear);
                alphaFadeEndedCallback = _callback;
            }
        }

        void Update()
        {
            if (alphaEasing != null)
            {
                // Advances by TimeManager.DeltaTime, so the fade follows that time source.
                alphaEasing.Increase(TimeManager.DeltaTime);
                alphaBlock.SetFloat(ShaderManager.AlphaId, alphaEasing.Current);
                for (int i=0; i<MeshRenderer.Count; ++i)
                {
                    MeshRenderer[i].SetPropertyBlock(alphaBlock);
                }

                if (alphaEasing.EndReached)
                {
                    alphaEasing = null;
                    // The field is cleared before invoking, so the callback runs once and a
                    // FadeOut started inside it keeps its own new callback.
                    if (alphaFadeEndedCallback != null)
                    {
                        Action cb = alphaFadeEndedCallback;
                        alphaFadeEndedCallback = null;
                        cb();
                    }
                }
            }
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        public void Reset()
        {
            for (int i=0; i<MeshRenderer.Count; ++i)
            {
                MeshRenderer[i].sharedMaterial = ShaderManager.Instance.GetEnemyDefaultMaterial(materialIds[i]);
                // Clearing the property block drops the alpha override, so the default material
                // renders with its own values.
                MeshRenderer[i].SetPropertyBlock(null);
            }
            alphaEasing = null;
            alphaFadeEndedCallback = null;
        }
    }
}
