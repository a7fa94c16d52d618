/*
 * Per-run state shared by a MiniStateMachine's commands: the controlled game object, the reference
 * transform for relative positions, stored objects and variables, and boss settings. Commands talk
 * back to the owner through events: JumpSignal for label jumps and NewSubCommandGroup for spawning
 * sub groups. ObjectDestroyedExternally fires when the object dies, is clicked as a chest, fades
 * out or is released to the pool. SetBossGroup and SetEliteBoss must run before SetGameObject,
 * which reads them to scale health and damage. CleanupObject undoes the event subscriptions that
 * SetGameObject adds.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor.ui;
using aldetor.balancing;

namespace aldetor.statemachine
{
    public class StateMachineContext
    {
        public delegate bool CheckSubGroupDelegate(string _id);
        public event System.Action<string> JumpSignal;
        public event System.Action<string, WeakCommandGroupReference, bool> NewSubCommandGroup;
        public event System.Action ObjectDestroyedExternally;

        private CheckSubGroupDelegate checkSubGroupDelegate;
        /// <summary>
        /// Holds Unity objects, one per key; values of any type go in contextVariables instead.
        /// </summary>
        private readonly Dictionary<string, Object> contextData = new Dictionary<string, Object>();
        private readonly Dictionary<string, object> contextVariables = new Dictionary<string, object>();
        
        private GameObject gameObject;
        private Destructible destructibleComp;
        private Transform transform;

        public GameObject ContextGameObject { get { return gameObject; } }

        public bool IsBossGroup { get { return this.isBossGroup; } }
        /// <summary>
        /// Elite status counts only within a boss group, so elite set on a non-boss group reads
        /// false.
        /// </summary>
        public bool IsEliteBoss { get {  return this.isBossGroup && this.isEliteBoss; } }

        private bool isBossGroup;
        private double bossDps;

        private HashSet<string> bossWeapons;

        private bool isEliteBoss;
        private bool dontAutoCleanup = false;
        
        public void SetBossGroup (bool _isBoss, double _bossDps, HashSet<string> _bossWeapons)
        {
            this.isBossGroup = _isBoss;
            this.bossDps = _bossDps;
            this.bossWeapons = _bossWeapons;
        }

        public void SetEliteBoss (bool _eliteBoss)
        {
            this.isEliteBoss = _eliteBoss;
        }

        public void SetCheckSubGroupDelegate (CheckSubGroupDelegate _delegate)
        {
            this.checkSubGroupDelegate = _delegate;
        }

        /// <summary>
        /// Without a delegate, every group is reported inactive.
        /// </summary>
        public bool IsSubGroupActive (string _id)
        {
            if (this.checkSubGroupDelegate != null)
            {
                return this.checkSubGroupDelegate(_id);
            }
            return false;
        }

        /// <summary>
        /// Health and damage come from the sector balancing tables. Bosses get boss health plus the
        /// stored damage per second spread over the boss weapons, and on event levels they use the
        /// event boss sector. Other enemies get enemy health and damage. Objects without an Enemy
        /// component get no scaling or health bar, but their death and chest click are still
        /// hooked.
        /// </summary>
        public void SetGameObject (GameObject _obj, bool _dontAutoCleanup = false, bool _enableWeapons = true)
        {
            this.dontAutoCleanup = _dontAutoCleanup;
            this.gameObject = _obj;
            Enemy enemy = this.gameObject.GetComponent<Enemy>();
            if (enemy)
            {
                int sector = GameProgressManager.Instance.CurrentSector;
                // to distinguish the bosses for the SharedBehaviours
                enemy.SetEliteBoss(this.IsEliteBoss);
                if (this.isBossGroup)
                {
                    if (EventLevelContext.Instance != null)
                    {
                        sector = EventLevelContext.Instance.GetEventBossSector();
                    }

                    double baseHealth = SectorBalancing.Instance.GetBossHealth(sector);
                    enemy.SetBaseHealth(baseHealth);

                    enemy.DistributeDPS(this.bossDps, this.bossWeapons);

                    Debug.Log("Set Boss object: " + IsEliteBoss);
                    if (this.IsEliteBoss)
                    {
                        enemy.Destructible.SetDamageReceiverType(Destructible.DamageReceiverType.EliteBoss);
                    }
                }
                else
                {
                    double baseHealth = SectorBalancing.Instance.GetEnemyHealth(sector);
                    enemy.SetBaseHealth(baseHealth);

                    double baseDmg = SectorBalancing.Instance.GetEnemyDamage(sector);
                    enemy.DistributeDamage(baseDmg, null);
                }
                
                InGameUIController.Instance.AddEnemyHealthBar( enemy);
            }

            Destructible destructible = this.gameObject.GetComponent<Destructible>();
            if (destructible)
            {
                // A later death raises ObjectDestroyedExternally through onObjectDied.
                destructible.Died += onObjectDied;
            }
            var chest = this.gameObject.GetComponent<Chest>();
            if (chest != null)
            {
                chest.ChestClicked += onChestClicked;
            }

            // Passing false leaves the weapons as they are; EnableWeapons can start them later.
            if (_enableWeapons)
            {
                this.EnableWeapons();
            }
        }

        private void onChestClicked(Chest _chest)
        {
            _chest.ChestClicked -= onChestClicked;
            if (ObjectDestroyedExternally != null)
            {
                ObjectDestroyedExternally();
            }
        }

        /// <summary>
        /// Weapons on child objects are included; nothing happens once the object has been cleaned
        /// up.
        /// </summary>
        public void DisableWeapons ()
        {
            if (this.gameObject != null)
            {
                Weapon[] weapons = this.gameObject.GetComponentsInChildren<Weapon>();

                // we need to stop firing when object is destroyed
                for (int i = 0; i < weapons.Length; i++)
                {
                    weapons[i].DeactivateWeapon();
                }
            }
        }

        public void EnableWeapons ()
        {
            if (this.gameObject != null)
            {
                Weapon[] weapons = this.gameObject.GetComponentsInChildren<Weapon>();

                // when object becomes active again, we have to restart the firing
                // if not ignored.
                for (int i = 0; i < weapons.Length; i++)
                {
                    if (!weapons[i].IgnoreInitialActivate)
                    {
                        weapons[i].ActivateWeapon();
                    }
                }
            }
        }

        public void MakeInvincible (bool _val)
        {
            if (this.gameObject != null)
            {
                Destructible dstr = this.gameObject.GetComponent<Destructible>();
                if (dstr)
                {
                    dstr.SetInvincible(_val);
                }
            }
        }

        /// <summary>
        /// Returns true when a removal was started. An Enemy fades out and reports
        /// ObjectDestroyedExternally only when the fade ends, while a pooled object without an
        /// Enemy is released and reported at once. Any other object, or none at all, returns false
        /// and is left alone.
        /// </summary>
        public bool KillGameObject ()
        {
            if (this.gameObject != null)
            {
                Enemy enemy = this.gameObject.GetComponent<Enemy>();
                if (enemy)
                {
                    enemy.FadeOut(onObjectFadedOut);
                    return true;
                }
                else if (this.gameObject.GetComponent<Prefetchable>() != null)
                {
                    PooledObjectManager.Instance.ReleaseObject(this.gameObject);

                    if (ObjectDestroyedExternally != null)
                    {
                        ObjectDestroyedExternally();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unhooks Died first, so a death after the fade cannot raise ObjectDestroyedExternally a
        /// second time.
        /// </summary>
        private void onObjectFadedOut ()
        {
            Destructible dstr = this.gameObject.GetComponent<Destructible>();
            if (dstr)
            {
                dstr.Died -= onObjectDied;
            }
            if (ObjectDestroyedExternally != null)
            {
                ObjectDestroyedExternally();
            }
        }

        /// <summary>
        /// Each hook fires once, because the handler detaches itself before reporting.
        /// </summary>
        private void onObjectDied (Destructible _destructible)
        {
            _destructible.Died -= onObjectDied;
            if (ObjectDestroyedExternally != null)
            {
                ObjectDestroyedExternally();
            }
        }

        public void SetTransform (Transform _transform)
        {
            this.transform = _transform;
        }

        /// <summary>
        /// With a reference transform, the given pose is relative to it: the position is rotated by
        /// the reference rotation and offset by the reference position. For example, a reference at
        /// (10,0,0) with no rotation and a position of (1,2,0) places the object at (11,2,0).
        /// Without a reference transform, the pose is used as world space.
        /// </summary>
        public void ApplyPosition (Vector3 _position, Quaternion _rotation)
        {
            if (gameObject != null)
            {
                Transform thisTransform = gameObject.transform;
                if (this.transform != null)
                {
                    Quaternion rot = this.transform.rotation * _rotation;
                    thisTransform.rotation = rot;

                    Vector3 pos = this.transform.rotation * _position + this.transform.position;
                    thisTransform.position = pos;
                }
                else
                {
                    thisTransform.rotation = _rotation;
                    thisTransform.position = _position;
                }
            }
        }

        /// <summary>
        /// Inverse of ApplyPosition: with the reference at (10,0,0) and no rotation, an object at
        /// (11,2,0) reads back (1,2,0). A missing game object gives the zero vector.
        /// </summary>
        public Vector3 GetPosition ()
        {
            Vector3 pos = Vector3.zero;
            if (gameObject != null)
            {
                Transform thisTransform = gameObject.transform;
                if (this.transform != null)
                {
                    Vector3 relPos = thisTransform.position - this.transform.position;
                    pos = Quaternion.Inverse(this.transform.rotation) * relPos;
                }
                else
                {
                    pos = thisTransform.position;
                }
            }
            return pos;
        }

        /// <summary>
        /// Returns the rotation relative to the reference transform, or identity when there is no
        /// game object.
        /// </summary>
        public Quaternion GetRotation ()
        {
            Quaternion rot = Quaternion.identity;
            if (gameObject != null)
            {
                Transform thisTransform = gameObject.transform;
                if (this.transform != null)
                {
                    rot = Quaternion.Inverse(this.transform.rotation) * thisTransform.rotation;
                }
                else
                {
                    rot = thisTransform.rotation;
                }
            }
            return rot;
        }

        /// <summary>
        /// Unhooks the death and chest handlers so that a pooled object reused later does not
        /// report into this context. With dontAutoCleanup set, the object stays in the scene.
        /// Either way the context lets go of it, so later calls here do nothing to it.
        /// </summary>
        public void CleanupObject ()
        {
            if (this.gameObject != null)
            {
                Destructible dest = this.gameObject.GetComponent<Destructible>();
                if (dest)
                {
                    dest.Died -= onObjectDied;
                }
                var chest = this.gameObject.GetComponent<Chest>();
                if (chest != null)
                {
                    chest.ChestClicked -= onChestClicked;
                }

                if (!dontAutoCleanup)
                {
                    PooledObjectManager.Instance.ReleaseObject(this.gameObject); ;
                }
                this.gameObject = null;
            }
        }

        /// <summary>
        /// Uses Dictionary.Add, so storing a second object under the same key throws; a missing key
        /// reads back null.
        /// </summary>
        public void StoreInContext (string _key, Object _obj)
        {
            this.contextData.Add(_key, _obj);
        }

        public Object GetFromContext (string _key)
        {
            if (this.contextData.ContainsKey(_key))
            {
                return contextData[_key];
            }
            return null;
        }

        /// <summary>
        /// Unlike StoreInContext, an existing key is overwritten.
        /// </summary>
        public void StoreVariable (string _key, object _obj)
        {
            if (!this.contextVariables.ContainsKey(_key))
            {
                this.contextVariables.Add(_key, _obj);
            }
            else{
                this.contextVariables[_key] = _obj;
            }
        }

        public object GetVariable (string _key)
        {
            if (this.contextVariables.ContainsKey(_key))
            {
                return contextVariables[_key];
            }
            return null;
        }

        /// <summary>
        /// Only raises the event; moving to the label is up to whoever listens, and with no
        /// listener nothing happens.
        /// </summary>
        public void Jump (string _label)
        {
            if (this.JumpSignal != null)
            {
                this.JumpSignal(_label);
            }
        }

        public void SpawnSubCommandGroup (string _id, WeakCommandGroupReference _grp, bool _destroyChilds)
        {
            if (this.NewSubCommandGroup != null)
            {
                this.NewSubCommandGroup(_id, _grp, _destroyChilds);
            }
        }
    }
}
