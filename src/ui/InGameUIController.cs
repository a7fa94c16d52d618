using UnityEngine;
using System.Collections.Generic;

namespace aldetor.ui
{
	/// <summary>
	/// Scene singleton for the combat feedback of a level: floating damage, heal, dodge and credit
	/// texts, tap and chest effects, tutorial target markers and enemy health bars. Nothing is
	/// drawn: texts and effects are kept as plain records for Lifetime seconds, health bars as
	/// the list of enemies that have one.
	/// </summary>
	public class InGameUIController : MonoBehaviour
	{
		public enum EffectType
		{
			DamageText,
			HealText,
			DodgeText,
			CreditText,
			TapEffect,
			CollectChestEffect
		}

		/// <summary>
		/// One text or effect. Position is in world space, except for TapEffect where it is the
		/// screen position of the touch.
		/// </summary>
		public class Effect
		{
			public EffectType Type;
			public Vector3 Position;
			// Damage, heal or credit amount; 0 for the others.
			public double Value;
			public bool IsCritical;
			public float Age;
		}

		private static InGameUIController instance = null;

		/// <summary>
		/// Seconds a text or effect stays before it is gone.
		/// </summary>
		public float Lifetime = 1.0f;

		private List<Effect> effects = new List<Effect>();
		private List<Enemy> healthBars = new List<Enemy>();

		/// <summary>
		/// Null in scenes without one.
		/// </summary>
		public static InGameUIController Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Texts and effects younger than Lifetime, oldest first.
		/// </summary>
		public List<Effect> Effects
		{
			get
			{
				return effects;
			}
		}

		/// <summary>
		/// Enemies with a health bar; an enemy drops out once it is released or destroyed.
		/// </summary>
		public List<Enemy> HealthBars
		{
			get
			{
				return healthBars;
			}
		}

		void Awake()
		{
			instance = this;
		}

		void OnDestroy()
		{
			// Only clears the static reference when it still points at this object.
			if( instance == this )
			{
				instance = null;
			}
		}

		void Update()
		{
			for( int i = effects.Count - 1; i >= 0; i-- )
			{
				effects[i].Age += Time.deltaTime;
				if( effects[i].Age >= Lifetime )
				{
					effects.RemoveAt( i );
				}
			}

			for( int i = healthBars.Count - 1; i >= 0; i-- )
			{
				if( healthBars[i] == null || !healthBars[i].gameObject.activeInHierarchy )
				{
					healthBars.RemoveAt( i );
				}
			}
		}

		public void AddDamageText( Vector3 _position, double _damage, bool _isCritical )
		{
			addEffect( EffectType.DamageText, _position, _damage, _isCritical );
		}

		public void AddHealText( Vector3 _position, double _health )
		{
			addEffect( EffectType.HealText, _position, _health, false );
		}

		public void AddDodgeText( Vector3 _position )
		{
			addEffect( EffectType.DodgeText, _position, 0, false );
		}

		public void AddCreditText( Vector3 _position, double _credits )
		{
			addEffect( EffectType.CreditText, _position, _credits, false );
		}

		/// <summary>
		/// _screenPosition is the touch position in pixels.
		/// </summary>
		public void AddTapEffect( Vector2 _screenPosition )
		{
			addEffect( EffectType.TapEffect, _screenPosition, 0, false );
		}

		public void ShowCollectChestEffect( Vector3 _position )
		{
			addEffect( EffectType.CollectChestEffect, _position, 0, false );
		}

		/// <summary>
		/// Puts a marker (a TutorialTargetMarker that follows its target) under this UI. The
		/// marker removes itself when its tutorial step ends.
		/// </summary>
		public void AddTargetMarker( Transform _marker )
		{
			_marker.SetParent( transform, false );
		}

		/// <summary>
		/// An enemy that already has a health bar keeps its one.
		/// </summary>
		public void AddEnemyHealthBar( Enemy _enemy )
		{
			if( _enemy != null && !healthBars.Contains( _enemy ) )
			{
				healthBars.Add( _enemy );
			}
		}

		private void addEffect( EffectType _type, Vector3 _position, double _value, bool _isCritical )
		{
			Effect effect = new Effect();
			effect.Type = _type;
			effect.Position = _position;
			effect.Value = _value;
			effect.IsCritical = _isCritical;
			effects.Add( effect );
		}
	}
}
