/*
 * Defines the conditions the state machine evaluates, how the editor serializes them, a list that
 * combines them with a logical AND, and the comparator extensions they use. Each condition's
 * Serialize writes a SerializableData whose first int is its GameConditionType, followed by its
 * own fields. Deserialize reads only those fields, because GameConditionList.OnAfterDeserialize
 * has already consumed the type tag to pick the class through lookupGameCondition. Conditions
 * driven by events must have RegisterEvents called before Evaluate and UnregisterEvents
 * afterwards; most keep these hooks empty and read live state when evaluated.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.eventbus;
using aldetor.statemachine;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.conditions {

	/// <summary>
	/// Compares the game's current AB group name with StringValue using StringComp.
	/// </summary>
	public class ABGroupCondition : IGameCondition {

		public enum ABGroupConditionType {
			ABGroupName,
		}
		public ABGroupConditionType ConditionType;
		
		public GameConditionStringComparator StringComp;
		public string StringValue;
		
		// Evaluation

		public bool Evaluate(StateMachineContext _ctx) {
			return StringComp.eval(GameContext.Instance.ABGroup, StringValue);
		}
		
		// Serialization (for editor)
		
		public SerializableData Serialize() {
			// The write order here (condition type, comparator, string) must match the read order
			// in Deserialize. Every condition below follows the same pairing.
			var data = new SerializableData(1);
			data.PushInt((int)GameConditionType.ABGroup);
			
			data.PushInt((int)ConditionType);
			data.PushInt((int)StringComp);
			data.PushString(StringValue);
			
			return (data);
		}
		
		/// <summary>
		/// The leading GameConditionType int is not read here, because the list consumes it before
		/// dispatching to this method.
		/// </summary>
		public void Deserialize(SerializableData _data) {
			ConditionType = (ABGroupConditionType)(_data.ReadInt());
			
			StringComp = (GameConditionStringComparator)(_data.ReadInt());
			StringValue = _data.ReadString();
		}
		
		// Event support

		public void RegisterEvents() {
		}

		public void UnregisterEvents() {
		}
	}
	
	/// <summary>
	/// Checks whether the ability assigned to Slot has the same id as Ability. An empty slot and a
	/// null Ability both become the empty string, so when both are empty they count as equal and
	/// isTrue passes.
	/// </summary>
	public class AbilityCondition : IGameCondition {

		public enum AbilityConditionType {
			AssignedAbility,
		}
		public AbilityConditionType ConditionType;
		
		public int Slot;
		public GameConditionBooleanComparator BooleanComp;
		
		public PlayerShipAbilityConfig Ability;
		
		public bool Evaluate(StateMachineContext _ctx) {
			var cfg = AbilityManager.Instance.GetAbilityInSlot(Slot);
			string abilityId = string.Empty;
			if (cfg != null) {
				abilityId = cfg.Id;
			}
			
			string reqId = string.Empty;
			if (Ability != null) {
				reqId = Ability.Id;
			}
			
			return (BooleanComp.eval(abilityId == reqId));
		}
		
		// Serialization (for editor)
		
		public SerializableData Serialize() {
			var data = new SerializableData(1);
			data.PushInt((int) GameConditionType.Ability);
			
			data.PushInt((int)ConditionType);
			data.PushInt(Slot);
			data.PushInt((int)BooleanComp);
			// Ability is written as an object reference and cast back with as in Deserialize, so a
			// stored object of another type reads back as null.
			data.PushGameObject(Ability);
		
			return (data);
		}
		
		public void Deserialize(SerializableData _data) {
			ConditionType = (AbilityConditionType)_data.ReadInt();
			Slot = _data.ReadInt();
			BooleanComp = (GameConditionBooleanComparator)_data.ReadInt();
			Ability = _data.ReadGameObject() as PlayerShipAbilityConfig;
		}
		
		// Events

		public void RegisterEvents() {
		}

		public void UnregisterEvents() {
		}
	}
	
	/// <summary>
	/// Compares boss health with DoubleValue in two modes. While registered, it uses only health
	/// values received after RegisterEvents and returns false until the first one arrives.
	/// Otherwise it falls back to the last BossHealthChangedEvent the bus kept, and returns false
	/// if there is none.
	/// </summary>
	public class BossCondition : IGameCondition {
	
		public enum BossConditionType {
			BossHealth,
		}
	
		public BossConditionType ConditionType;
		public GameConditionNumericComparator Comp;
		public double DoubleValue;
		
		private bool valueSet = false;
		private double health;
		
		private bool listeningToEventBus = false;
		
		public bool Evaluate(StateMachineContext _ctx) {
			if (listeningToEventBus) {
				if (valueSet) {
					return(Comp.eval(health, DoubleValue));
				}
			}
			else {
				
				BossHealthChangedEvent lastEvt = 
					EventBus.Instance.GetLastEvent<BossHealthChangedEvent>();
				if (lastEvt != null) {
					return(Comp.eval(lastEvt.Health, DoubleValue));
				}
			}
			
			return (false);
		}
		
		// Serialization (for editor)
		
		public SerializableData Serialize() {
			var data = new SerializableData(1);
			data.PushInt((int) GameConditionType.Boss);
			
			data.PushInt((int)ConditionType);
			data.PushInt((int)Comp);
			data.PushDouble(DoubleValue);
			
			return (data);
		}
		
		public void Deserialize(SerializableData _data) {
			ConditionType = (BossConditionType)(_data.ReadInt());
			
			Comp = (GameConditionNumericComparator)(_data.ReadInt());
			DoubleValue = _data.ReadDouble();
		}
		
		// Events

		public void RegisterEvents() {
			// Clearing valueSet before subscribing stops a health value from an earlier
			// registration from being used.
			valueSet = false;
			EventBus.Instance.Register<BossHealthChangedEvent>(healthChanged);
			listeningToEventBus = true;
		}
		
		private void healthChanged(BossHealthChangedEvent _event) {
			valueSet = true;
			health = _event.Health;		}

		public void UnregisterEvents() {
			EventBus.Instance.Unregister<BossHealthChangedEvent>(healthChanged);
			listeningToEventBus = false;
		}
		
	}
	
	/// <summary>
	/// Becomes true once the tutorial manager reports the ButtonId button. Neither UnregisterEvents
	/// nor RegisterEvents clears dataValid, so it stays true after that.
	/// </summary>
	public class ButtonCondition : IGameCondition {

		public string ButtonId;
		
		private bool dataValid = false;
		private string lastButtonId = null;
		
		// Evaluation

		public bool Evaluate(StateMachineContext _ctx) {
			return (dataValid && lastButtonId == ButtonId);
		}
		
		// Serialization (for editor)
		
		public SerializableData Serialize() {
			var data = new SerializableData(1);
			data.PushInt((int) GameConditionType.Button);
			data.PushString(ButtonId);
			return (data);
		}
		
		public void Deserialize(SerializableData _data) {
			ButtonId = _data.ReadString();
		}
		
		// Event support

		public void RegisterEvents() {
		
			TutorialManager.Instance.WaitForTutorialButton(ButtonId, onButtonEvent);
		}
		
		private void onButtonEvent() {
			dataValid = true;
			// Records the id that was waited on, and Evaluate compares it with the current
			// ButtonId.
			lastButtonId = ButtonId;
		}

		public void UnregisterEvents() {
			TutorialManager.Instance.RemoveWaiTForButonCallback(ButtonId, onButtonEvent);
		}
	}

	/// <summary>
	/// Reads VariableName from the state machine context and compares it numerically with Value. A
	/// missing context, a missing variable or a value not boxed as double (an int, for example)
	/// evaluates to false.
	/// </summary>
	public class ContextVariableCondition : IGameCondition {

		public string VariableName;
		public GameConditionNumericComparator Comp;
		public double Value;
		
		// Evaluation
		
		public bool Evaluate(StateMachineContext _ctx) {
			if (_ctx != null) {
				var varVal = _ctx.GetVariable(VariableName);
				if (varVal is double) {
					var val = (double)varVal;
					return Comp.eval(val, Value);
				}
			}
			return (false);
		}
		
		// Serialization (for editor)

		public SerializableData Serialize() {
			var data = new SerializableData(1);
			data.PushInt((int)GameConditionType.Variable);
			
			data.PushString(VariableName);
			data.PushInt((int)Comp);
			data.PushDouble(Value);
			return (data);
		}

		public void Deserialize(SerializableData _data) {
			VariableName = _data.ReadString();
			Comp = (GameConditionNumericComparator)_data.ReadInt();
			Value = _data.ReadDouble();
		}
		
		// Event support

		public void RegisterEvents() {
		}

		public void UnregisterEvents() {
		}
	}
	
	
	/// <summary>
	/// Compares the number of permanent boosts of the configured boost's type with Value, and
	/// returns false when no boost is set.
	/// </summary>
	public class DarkMatterBoostCondition : IGameCondition {
	
		
		public PermanentBoostConfig Boost;
		public GameConditionNumericComparator Comp;
		public int Value;
		
		public DarkMatterBoostCondition() {
			
		}
		
		// Evaluation

		public bool Evaluate(StateMachineContext _ctx) {
			
			if (Boost != null) {
				BoostType type = Boost.Type;
				int bm = BoostManager.Instance.GetPermanentBoostCount(type, false);
				
				return (Comp.eval(bm, Value));
			}
			
			return (false);
		}
		
		// Serialization (for editor)

		public SerializableData Serialize() {
			var data = new SerializableData(1);
			data.PushInt((int) GameConditionType.DarkMatterBoost);
			
			data.PushGameObject(Boost);
			data.PushInt((int)Comp);
			data.PushInt(Value);
			
			return (data);
		}

		public void Deserialize(SerializableData _data) {
			Boost = _data.ReadGameObject() as PermanentBoostConfig;
			Comp = (GameConditionNumericComparator) _data.ReadInt();
			Value = _data.ReadInt();
		}
		
		// Event support

		public void RegisterEvents() {
		}

		public void UnregisterEvents() {
		}
	}

	/// <summary>
	/// Compares the health percentage of the first Destructible on the context object or its
	/// children with Value. Returns false when the context, the object or the Destructible is
	/// missing.
	/// </summary>
	public class EnemyCondition : IGameCondition {
		
		public enum EnemyConditionType {
			Health,
		}
		public EnemyConditionType ConditionType;
		
		public GameConditionNumericComparator Comp;
		public double Value;

		// Evaluation
		
		public bool Evaluate(StateMachineContext _ctx) {
			if (_ctx != null) {
				var enemy = _ctx.ContextGameObject;
				if (enemy != null) {
				
					if (ConditionType == EnemyConditionType.Health) {
						// Checks spawned-enemy health
						
						var dest = enemy.GetComponentInChildren<Destructible>();
						if (dest != null) {
							return Comp.eval(dest.HealthPercentage, Value);
						}
					}
					
				}
			}
			return (false);
		}
		
		// Serialization (for editor)
		
		public SerializableData Serialize() {
			var data = new SerializableData(1);
			data.PushInt((int)GameConditionType.Enemy);
			
			data.PushInt((int)ConditionType);
			data.PushInt((int)Comp);
			data.PushDouble(Value);
			return (data);
		}

		public void Deserialize(SerializableData _data) {
			ConditionType = (EnemyConditionType) _data.ReadInt();
			Comp = (GameConditionNumericComparator)_data.ReadInt();
			Value = _data.ReadDouble();
		}
		
		// Event support

		public void RegisterEvents() {
		}

		public void UnregisterEvents() {
		}		
	}
	
	/// <summary>
	/// Passes when the event's active state matches IsActive: true expects the event to be active,
	/// false expects it to be inactive.
	/// </summary>
	public class EventCondition : IGameCondition {

		public bool IsActive;
		public EventConfig Event;

		public bool Evaluate(StateMachineContext _ctx) {
			bool isActive = Event.IsActive;
			if (IsActive) {
				return isActive;
			}
			else {
				return !isActive;
			}
		}

		public SerializableData Serialize() {
			var data = new SerializableData(1);
			data.PushInt((int)GameConditionType.Event);

			data.PushBool(IsActive);
			data.PushGameObject(Event);

			return (data);
		}
		public void Deserialize(SerializableData _data) {
			// Data with any version other than 1 leaves both fields unchanged.
			if (_data.Version == 1) {
				IsActive = _data.ReadBool();
				Event = (EventConfig) _data.ReadGameObject();
			}
		}

		public void RegisterEvents() {
		}

		public void UnregisterEvents() {
		}
	}

	//
	// Evaluates to true, if all of the contained conditions are true.
	// If this list-condition is part of another one, the enclosing 
	// list-condition destroys all its own sub IGameCondition elements. 
	// 
	// For that reason, when the list-condition's Serialize ()-method is called,
	// all contained elements get serialized individualy and the serialized data
	// is remembered seperately. If the list's Deserialize ()-method is called,
	// it restores its sub data from that data-blocks.
	//
	[Serializable]
	public class GameConditionList : UnityEngine.ISerializationCallbackReceiver, aldetor.IHasWeakReference {
		
		public int DataVersion;
		/// <summary>
		/// Live condition objects. The serialized form lives in SerializedConditions, and this list
		/// is rebuilt from it in OnAfterDeserialize.
		/// </summary>
		public List<IGameCondition> Conditions = new List<IGameCondition>();
		public List<SerializableData> SerializedConditions = new List<SerializableData>();
		
		/// <summary>
		/// A new instance gets a fresh GUID. DeserializeFrom overwrites it only for data carrying
		/// the v2 marker, so older data keeps this instance's id.
		/// </summary>
		public string UniqueId = Guid.NewGuid().ToString();
		
		/// <summary>
		/// Short-circuit AND: stops at the first condition that fails and returns true for an empty
		/// list.
		/// </summary>
		public bool Evaluate(StateMachineContext _ctx) {
			for (int i=0; i<Conditions.Count; i++) {
				if (!Conditions[i].Evaluate(_ctx)) {
					return (false);
				}
			}
			return (true);
		}
		
		public void RegisterEvents() {
			for (int i=0; i<Conditions.Count; i++) {
				Conditions[i].RegisterEvents();
			}
		}
		
		public void UnregisterEvents() {
			for (int i=0; i<Conditions.Count; i++) {
				Conditions[i].UnregisterEvents();
			}
		}
		
		/// <summary>
		/// Maps a serialized type tag to a new, empty condition. An unknown tag gives null, and
		/// OnAfterDeserialize then drops that entry.
		/// </summary>
		private IGameCondition lookupGameCondition(GameConditionType _type) {
			if (_type == GameConditionType.Tutorial) {
				return (new TutorialCondition());
			}
			else if (_type == GameConditionType.Sector) {
				return (new SectorCondition());
			}
			else if (_type == GameConditionType.Wallet) {
				return (new WalletCondition());
			}
			else if (_type == GameConditionType.Objective) {
				return new ObjectiveCondition();
			}
			else if (_type == GameConditionType.Ship) {
				return new ShipCondition();
			}
			else if (_type == GameConditionType.InstantBoost) {
				return new InstantBoostCondition();
			}
			else if (_type == GameConditionType.ABGroup) {
				return new ABGroupCondition();
			}
			else if (_type == GameConditionType.Ability) {
				return new AbilityCondition();
			}
			else if (_type == GameConditionType.Enemy) {
				return new EnemyCondition();
			}
			else if (_type == GameConditionType.Variable) {
				return new ContextVariableCondition();
			}
			else if (_type == GameConditionType.Promotion) {
				return new PromoCondition();
			}
			else if (_type == GameConditionType.Boss) {
				return new BossCondition();
			}
			else if (_type == GameConditionType.RewardState) {
				return new RewardStateCondition();
			}
			else if (_type == GameConditionType.Or) {
				return new OrCondition();
			}
			else if (_type == GameConditionType.Notification) {
				return new NotificationCondition();
			}
			else if (_type == GameConditionType.LevelContext) {
				return new LevelContextCondition();
			}
			else if (_type == GameConditionType.Button) {
				return new ButtonCondition();
			}
			else if (_type == GameConditionType.Screen) {
				return new ScreenCondition();
			}
			else if (_type == GameConditionType.Lifecycle) {
				return new LifecycleCondition();
			}
			else if (_type == GameConditionType.DarkMatterBoost) {
				return new DarkMatterBoostCondition();
			}
			else if (_type == GameConditionType.Time) {
				return new TimeCondition();
			}
			else if (_type == GameConditionType.Event) {
				return new EventCondition();
			}
			
			return (null);
		}
		
		/// <summary>
		/// Writes the v2 layout: the marker string, UniqueId, the count, then each condition's data
		/// block. OnBeforeSerialize runs first so the blocks reflect the current Conditions.
		/// </summary>
		public void SerializeTo(SerializableData _data) {
			OnBeforeSerialize();
			
			_data.PushString("##conditionlist_v2##");
			_data.PushString(UniqueId);
			
			_data.PushInt(SerializedConditions.Count);
			
			for (int i=0; i<SerializedConditions.Count; i++) {
				_data.PushSerializableData(SerializedConditions[i]);
			}
		}
		
		/// <summary>
		/// A copy made through the serialized form, so it shares no condition with this list.
		/// </summary>
		public GameConditionList Clone() {
			// UniqueId is copied too, because the v2 layout carries it.
			SerializableData data = new SerializableData(1);
			SerializeTo(data);
			GameConditionList copy = new GameConditionList();
			copy.DeserializeFrom(data);
			return copy;
		}

		public void DeserializeFrom(SerializableData _data) {
			
			SerializedConditions.Clear();
			
			// Peeks instead of reading, so data without the v2 marker can still be read in the
			// older layout, which begins directly with the count.
			var peeked = _data.Peekstring();
			if (peeked == "##conditionlist_v2##") {
				
				_data.ReadString();
				UniqueId = _data.ReadString();
				
				var numConditions = _data.ReadInt();
				
				for (int i=0; i<numConditions; i++) {
					SerializedConditions.Add(_data.ReadSerializableData());
				}
			}
			else {
				var numConditions = _data.ReadInt();
				
				for (int i=0; i<numConditions; i++) {
					SerializedConditions.Add(_data.ReadSerializableData());
				}
			}
			
			// Turns the collected blocks into live Conditions. Without this call, Conditions would
			// keep its previous contents.
			OnAfterDeserialize();
		}
		
		
		
		/// <summary>
		/// Called before Unity serializes and by SerializeTo. Replaces every block with a fresh one
		/// built from Conditions.
		/// </summary>
		public void OnBeforeSerialize() {
			SerializedConditions.Clear();
			for (int i=0; i<Conditions.Count; i++) {
				
				var serialized = Conditions[i].Serialize();
				SerializedConditions.Add(serialized);
			}
		}
		
		public void OnAfterDeserialize() {
			Conditions.Clear();
			for (int i=0; i<SerializedConditions.Count; i++) {
				var serialized = SerializedConditions[i];
				// Rewinds the block so the type tag is read from its start, even if the block was
				// read before.
				serialized.ResetReader();

				// Consumes the type tag each Serialize writes first, so Deserialize sees only the
				// condition's own fields.
				var type = (GameConditionType)serialized.ReadInt();
				
				IGameCondition cond = lookupGameCondition(type);
					
				if (cond != null) {
					cond.Deserialize(serialized);
					Conditions.Add(cond);
				}
			}
		}

		/// <summary>
		/// Collects weak references only from conditions that expose them; other conditions add
		/// nothing.
		/// </summary>
		public List<IWeakReference> GetWeakReferences() {
			var list = new List<IWeakReference>();
			for (int i=0; i<Conditions.Count; i++) {
				if (Conditions[i] is aldetor.IHasWeakReference) {
					list.AddRange(((aldetor.IHasWeakReference)Conditions[i]).GetWeakReferences());
				}
			}
			return (list);
		}
		
	}
	
	/// <summary>
	/// All four overloads use the same comparator mapping, and an unrecognized comparator value
	/// returns false.
	/// </summary>
	public static class GameConditionNumericComparatorExtension {
	
		public static bool eval(this GameConditionNumericComparator _type, long _val1, long _val2) {
			if (_type == GameConditionNumericComparator.equals) {
				return _val1 == _val2;
			}
			else if (_type == GameConditionNumericComparator.greater) {
				return _val1 > _val2;
			}
			else if (_type == GameConditionNumericComparator.greaterOrEqual) {
				return _val1 >= _val2;
			}
			else if (_type == GameConditionNumericComparator.less) {
				return _val1 < _val2;
			}
			else if (_type == GameConditionNumericComparator.lessOrEqual) {
				return _val1 <= _val2;
			}
			
			return (false);
		}
		
		/// <summary>
		/// equals is an exact floating-point test, so two values computed in different ways can
		/// differ by rounding and fail it.
		/// </summary>
		public static bool eval(this GameConditionNumericComparator _type, double _val1, double _val2) {
			if (_type == GameConditionNumericComparator.equals) {
				return _val1 == _val2;
			}
			else if (_type == GameConditionNumericComparator.greater) {
				return _val1 > _val2;
			}
			else if (_type == GameConditionNumericComparator.greaterOrEqual) {
				return _val1 >= _val2;
			}
			else if (_type == GameConditionNumericComparator.less) {
				return _val1 < _val2;
			}
			else if (_type == GameConditionNumericComparator.lessOrEqual) {
				return _val1 <= _val2;
			}
			
			return (false);
		}
		
		public static bool eval(this GameConditionNumericComparator _type, float _val1, float _val2) {
			if (_type == GameConditionNumericComparator.equals) {
				return _val1 == _val2;
			}
			else if (_type == GameConditionNumericComparator.greater) {
				return _val1 > _val2;
			}
			else if (_type == GameConditionNumericComparator.greaterOrEqual) {
				return _val1 >= _val2;
			}
			else if (_type == GameConditionNumericComparator.less) {
				return _val1 < _val2;
			}
			else if (_type == GameConditionNumericComparator.lessOrEqual) {
				return _val1 <= _val2;
			}
			
			return (false);
		}
		
		public static bool eval(this GameConditionNumericComparator _type, int _val1, int _val2) {
			if (_type == GameConditionNumericComparator.equals) {
				return _val1 == _val2;
			}
			else if (_type == GameConditionNumericComparator.greater) {
				return _val1 > _val2;
			}
			else if (_type == GameConditionNumericComparator.greaterOrEqual) {
				return _val1 >= _val2;
			}
			else if (_type == GameConditionNumericComparator.less) {
				return _val1 < _val2;
			}
			else if (_type == GameConditionNumericComparator.lessOrEqual) {
				return _val1 <= _val2;
			}
			
			return (false);
		}
	}


	public static class GameConditionBooleanComparatorExtension {
	
		/// <summary>
		/// isTrue passes for true and isFalse for false; any other comparator value returns false.
		/// </summary>
		public static bool eval(this GameConditionBooleanComparator _type, bool _val) {
			bool otherVal = true;
		
			if (_type == GameConditionBooleanComparator.isTrue) {
				return _val == otherVal;
			}
			else if (_type == GameConditionBooleanComparator.isFalse) {
				return (!_val);
			}
			return (false);
		}
	}
	
	
	
	public static class GameConditionStringComparatorExtension {
	
		/// <summary>
		/// Null strings count as empty, so null equals the empty string. string.Equals then
		/// compares ordinally and case-sensitively.
		/// </summary>
		public static bool eval(this GameConditionStringComparator _type, string _val1, string _val2) {
			if (_val1 == null) {
				_val1 = string.Empty;
			}
			if (_val2 == null) {
				_val2 = string.Empty;
			}
			
			if (_type == GameConditionStringComparator.Equals) {
				return _val1.Equals(_val2);
			}
			else if (_type == GameConditionStringComparator.NotEquals) {
				return _val1.Equals(_val2) == false;
			}
			
			return (false);
		}
		
	}
	
	/// <summary>
	/// Evaluate returns false for every configuration. ConditionType and BooleanComp only
	/// round-trip through serialization.
	/// </summary>
	public class InstantBoostCondition : IGameCondition {
	
		public enum InstantBoostConditionType {
			ChestActive,
			Activated,
		}
		public InstantBoostConditionType ConditionType;
		
		public GameConditionBooleanComparator BooleanComp;
		
		// Evaluation

		public bool Evaluate(StateMachineContext _ctx) {
			return false;
		}
		
		// Serialization (for editor)
		
		public SerializableData Serialize() {
			var data = new SerializableData(1);
			data.PushInt((int)GameConditionType.InstantBoost);
			
			data.PushInt((int)ConditionType);
			data.PushInt((int)BooleanComp);
		
			return (data);
		}
		
		public void Deserialize(SerializableData _data) {
			ConditionType = (InstantBoostConditionType)_data.ReadInt();
			BooleanComp = (GameConditionBooleanComparator)_data.ReadInt();
		}
		
		// Events

		public void RegisterEvents() {
		}

		public void UnregisterEvents() {
		}
	}
	
	/// <summary>
	/// True when a LevelContext instance exists and its state equals State.
	/// </summary>
	public class LevelContextCondition : IGameCondition {

		public LevelContext.ContextState State;
		
		// Evaluation
		
		public bool Evaluate(StateMachineContext _ctx) {
			if (LevelContext.Instance != null) {
				return (LevelContext.Instance.State == State);
			}
			
			return (false);
		}
		
		// Serialization (for editor)
		
		public SerializableData Serialize() {
			// Written as version 2, which stores the enum value directly. Deserialize still
			// accepts version 1.
			var data = new SerializableData(2);
			data.PushInt((int) GameConditionType.LevelContext);
			data.PushInt((int) State);
			
			return (data);
		}
		
		public void Deserialize(SerializableData _data) {
			// Version 1 data stores fixed codes 0 to 3, each mapped explicitly to an enum member.
			// Any other code leaves State unchanged.
			if (_data.Version == 1) {
				int state = _data.ReadInt();
				if (state == 0) {
					State = LevelContext.ContextState.Init;	
				}
				else if (state == 1) {
					State = LevelContext.ContextState.BossLethalDamage;	
				}
				else if (state == 2) {
					State = LevelContext.ContextState.BossLost;	
				}
				else if (state == 3) {
					State = LevelContext.ContextState.BossWon;	
				}
			}
			if (_data.Version == 2) {
				State = (LevelContext.ContextState) _data.ReadInt();
			}
		}
		
		// Event support

		public void RegisterEvents() {
		}

		public void UnregisterEvents() {
		}
	}
	
	/// <summary>
	/// True when a Lifecycle instance exists and its state equals State.
	/// </summary>
	public class LifecycleCondition : IGameCondition {

		public Lifecycle.LifecycleState State;
		
		// Evaluation
		
		public bool Evaluate(StateMachineContext _ctx) {
			if (Lifecycle.Instance != null) {
				return (Lifecycle.Instance.State == State);
			}
			
			return (false);
		}
		
		// Serialization (for editor)
		
		public SerializableData Serialize() {
			var data = new SerializableData(1);
			data.PushInt((int) GameConditionType.Lifecycle);
			data.PushInt((int) State);
			
			return (data);
		}
		
		public void Deserialize(SerializableData _data) {
			State = (Lifecycle.LifecycleState) _data.ReadInt();
		}
		
		// Events

		public void RegisterEvents() {
		}

		public void UnregisterEvents() {
		}
	}
}
