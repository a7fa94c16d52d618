namespace aldetor.util
{
	/// <summary>
	/// Caps the damage that enemy shots deal to the player at a damage per second. The budget
	/// grows by the limit for every second passed to IncrementTime since the counter was made,
	/// and every committed shot spends from it, so on average the damage since then never exceeds
	/// the limit. A limit of zero or less allows no damage at all.
	/// </summary>
	public class DPSCounter
	{
		private double limit;
		private double elapsedTime;
		private double committedDamage;

		public DPSCounter(double _limit)
		{
			this.limit = _limit;
		}

		public void IncrementTime(double _deltaTime)
		{
			if (_deltaTime > 0.0)
			{
				this.elapsedTime += _deltaTime;
			}
		}

		/// <summary>
		/// Whether a shot of _damage fits into the budget built up so far; a shot that does not
		/// fit yet does after enough time has passed.
		/// </summary>
		public bool IsDamgeAllowed(double _damage)
		{
			if (this.limit <= 0.0)
			{
				return false;
			}
			return this.committedDamage + _damage <= this.limit * this.elapsedTime;
		}

		public void CommitDamage(double _damage)
		{
			this.committedDamage += _damage;
		}
	}
}
