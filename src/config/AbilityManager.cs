using System;
using System.Collections.Generic;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.config
{
    /// <summary>
    /// The three ability slots of the ship and the use of their abilities in combat. Which ability
    /// sits in which slot is kept in ShipData.techs through AssignTechTransaction; an event fight
    /// with a friend's ship overrides the slots for the session only. A used ability is Active
    /// until it reports that it is done, then on Cooldown for its (boosted) cooldown in game time,
    /// then Available again. Every use is counted through UseTechTransaction.
    /// </summary>
    public class AbilityManager : MonoBehaviour
    {
        /// <summary>
        /// The ability menu, the slot overlay and the event fight overrides all use slots 0 to 2.
        /// </summary>
        public const int SLOT_COUNT = 3;

        /// <summary>
        /// The tutorial runs while the highest sector is below 2 (LevelContext.Start), so the
        /// abilities unlocked by the bosses of those sectors come with the tutorial.
        /// </summary>
        private const int TUTORIAL_SECTORS = 2;

        private static AbilityManager instance;

        /// <summary>
        /// Created on first access. AddComponent runs Awake, which sets instance and keeps the
        /// object across scenes.
        /// </summary>
        public static AbilityManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("AbilityManager");
                    instance = go.AddComponent<AbilityManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Raised by ResetAbilities: every running ability gives itself back to the pool.
        /// </summary>
        public event Action Reset;

        /// <summary>
        /// Raised when an ability is used, with its type.
        /// </summary>
        public event Action<ShipAbilityType> AbilityUsed;

        /// <summary>
        /// Raised once a use has been counted in the statistics.
        /// </summary>
        public event Action TechUsed;

        /// <summary>
        /// Raised with the slot and the tech id (or "&lt;empty&gt;") once an assignment is stored.
        /// </summary>
        public event Action<int, string> TechAssigned;

        /// <summary>
        /// Session-only slot contents (a friend's ship in an event fight); a null id is an empty
        /// slot. Never saved.
        /// </summary>
        private Dictionary<int, string> overriddenTechs = new Dictionary<int, string>();

        /// <summary>
        /// State per ability id; an id that is not listed is Available.
        /// </summary>
        private Dictionary<string, AbilityState> states = new Dictionary<string, AbilityState>();
        private Dictionary<string, float> cooldowns = new Dictionary<string, float>();

        /// <summary>
        /// Counts ResetAbilities calls, so an ability killed by a reset that still reports its end
        /// later does not start a cooldown.
        /// </summary>
        private int resetCount = 0;

        void Awake()
        {
            // Any later copy destroys itself so only the first instance remains.
            if ((instance != null) && (instance.GetInstanceID() != this.GetInstanceID()))
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        void OnDestroy()
        {
            if (instance != null && instance.GetInstanceID() == GetInstanceID())
            {
                instance = null;
            }
        }

        /// <summary>
        /// The ability in the slot, or null for an empty slot or an unknown id. An override wins
        /// over the stored assignment.
        /// </summary>
        public PlayerShipAbilityConfig GetAbilityInSlot(int _slot)
        {
            string id = TransactionDBManager.Instance.ShipData.techs.GetAssignedTech(_slot);

            if (overriddenTechs.ContainsKey(_slot))
            {
                id = overriddenTechs[_slot];
            }

            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return PlayerShipConfigManager.Instance.GetAbilityConfigById(id);
        }

        /// <summary>
        /// The first empty slot, or -1 when all are taken.
        /// </summary>
        public int GetFreeTechSlot()
        {
            for (int i = 0; i < SLOT_COUNT; i++)
            {
                if (GetAbilityInSlot(i) == null)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// An ability can be put into or taken out of a slot only while it is not running and not
        /// cooling down. An empty slot (null) is always assignable.
        /// </summary>
        public bool IsAssignable(PlayerShipAbilityConfig _ability)
        {
            if (_ability == null)
            {
                return true;
            }
            return getState(_ability.Id) == AbilityState.Available;
        }

        /// <summary>
        /// Stores the ability (null empties the slot) through AssignTechTransaction. With
        /// _withEvents the transaction raises TechAssigned once it is applied.
        /// </summary>
        public void AssignAbility(int _slot, PlayerShipAbilityConfig _ability, bool _withEvents)
        {
            string id = null;
            if (_ability != null)
            {
                id = _ability.Id;
            }

            AssignTechTransaction transaction = new AssignTechTransaction(_slot, id, _withEvents);
            TransactionDBManager.Instance.ApplyTransaction(transaction);
        }

        /// <summary>
        /// Uses the ability in the slot: takes its prefab from the pool, gives it the ship's
        /// boosted ability value and crit stats and activates it, raises AbilityUsed and counts the
        /// use. False when the slot is empty, the ability has no prefab, or it is not Available.
        /// </summary>
        public bool UseAbility(int _slot)
        {
            PlayerShipAbilityConfig config = GetAbilityInSlot(_slot);
            if (config == null || config.Ability == null || getState(config.Id) != AbilityState.Available)
            {
                return false;
            }

            GameObject abilityObject = PooledObjectManager.Instance.GetObject(config.Ability);
            IAbility ability = abilityObject.GetComponent<IAbility>();

            double value = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Abilities);
            double boostedValue = BoostHelper.CalculateBoostedValue(value, BoostQueryType.AbilityValue);
            ability.SetAbilityValue(boostedValue);

            double critChance = BoostHelper.CalculateBoostedValue(ability.GetDefaultCritChance(), BoostQueryType.CritChance);
            double critFactor = BoostHelper.CalculateBoostedValue(ability.GetDefaultCritFactor(), BoostQueryType.CritFactor);
            ability.SetCritStats(critChance, critFactor);

            // Active is set before Activate, because an ability may report its end at once
            // (Reboot).
            string id = config.Id;
            int activation = resetCount;
            states[id] = AbilityState.Active;
            ability.Activate(() =>
            {
                if (activation == resetCount)
                {
                    startCooldown(config);
                }
            });

            if (AbilityUsed != null)
            {
                AbilityUsed(config.Type);
            }

            UseTechTransaction transaction = new UseTechTransaction(id, DateTime.UtcNow, true);
            TransactionDBManager.Instance.ApplyTransaction(transaction);

            return true;
        }

        /// <summary>
        /// Ends every cooldown at once; running abilities are left alone.
        /// </summary>
        public void ResetCooldowns()
        {
            foreach (var id in new List<string>(cooldowns.Keys))
            {
                states.Remove(id);
            }
            cooldowns.Clear();
        }

        /// <summary>
        /// Kills every running ability and ends every cooldown, so all abilities are Available.
        /// </summary>
        public void ResetAbilities()
        {
            resetCount++;
            states.Clear();
            cooldowns.Clear();

            if (Reset != null)
            {
                Reset();
            }
        }

        /// <summary>
        /// Only for this session; nothing is saved. A null id shows the slot as empty.
        /// </summary>
        public void OverrideAssignedTech(int _slot, string _id)
        {
            if (overriddenTechs.ContainsKey(_slot))
            {
                overriddenTechs[_slot] = _id;
            }
            else
            {
                overriddenTechs.Add(_slot, _id);
            }
        }

        public void ClearOverriddenTechs()
        {
            overriddenTechs.Clear();
        }

        /// <summary>
        /// True for the abilities that bosses of the tutorial sectors unlock: the tutorial itself
        /// introduces them, so they get no "new" badge.
        /// </summary>
        public bool IsTutorialAbility(string _id)
        {
            PlayerShipAbilityConfig config = PlayerShipConfigManager.Instance.GetAbilityConfigById(_id);
            if (config == null)
            {
                return false;
            }
            return config.UnlockType == PlayerShipAbilityConfig.TechUnlockTypes.Sector && config.UnlockSector < TUTORIAL_SECTORS;
        }

        public void NotifyTechAssigned(int _slot, string _id)
        {
            if (TechAssigned != null)
            {
                TechAssigned(_slot, _id);
            }
        }

        public void NotifyTechUsed()
        {
            if (TechUsed != null)
            {
                TechUsed();
            }
        }

        private AbilityState getState(string _id)
        {
            if (states.ContainsKey(_id))
            {
                return states[_id];
            }
            return AbilityState.Available;
        }

        private void startCooldown(PlayerShipAbilityConfig _config)
        {
            states[_config.Id] = AbilityState.Cooldown;
            cooldowns[_config.Id] = _config.GetCooldown();
        }

        /// <summary>
        /// Cooldowns run on game time, so they stand still while a menu stops the game.
        /// </summary>
        void Update()
        {
            if (cooldowns.Count == 0)
            {
                return;
            }

            float dt = TimeManager.DeltaTime;
            foreach (var id in new List<string>(cooldowns.Keys))
            {
                float left = cooldowns[id] - dt;
                if (left <= 0f)
                {
                    cooldowns.Remove(id);
                    states.Remove(id);
                }
                else
                {
                    cooldowns[id] = left;
                }
            }
        }
    }
}
