namespace aldetor.util
{
	/// <summary>
	/// Eases a float from one value to another over a duration. The owner advances it with
	/// Increase, usually by the frame's delta time, and reads Current. Current is _from until the
	/// first Increase and exactly _to once EndReached is true. A duration of zero or less ends at
	/// once.
	/// </summary>
	public class ValueEasing
	{
		private float from;
		private float to;
		private float duration;
		private float elapsed;
		private float current;
		private EasingEquationDelegate easingEquation;

		public ValueEasing(float _from, float _to, float _duration, SplineEasing _easing)
			: this(_from, _to, _duration, EasingEquations.GetEquation(_easing))
		{
		}

		public ValueEasing(float _from, float _to, float _duration, EasingEquationDelegate _easingEquation)
		{
			this.from = _from;
			this.to = _to;
			this.duration = _duration;
			this.elapsed = 0f;
			this.easingEquation = _easingEquation;
			this.current = this.EndReached ? _to : _from;
		}

		public float Current
		{
			get { return this.current; }
		}

		public bool EndReached
		{
			get { return this.elapsed >= this.duration; }
		}

		/// <summary>
		/// Time past the end is dropped and negative steps do not move the time back.
		/// </summary>
		public void Increase(float _delta)
		{
			if (_delta > 0f)
			{
				this.elapsed += _delta;
			}
			if (this.EndReached)
			{
				this.elapsed = System.Math.Max(this.duration, 0f);
				this.current = this.to;
			}
			else
			{
				this.current = this.easingEquation(this.elapsed, this.from, this.to - this.from, this.duration);
			}
		}
	}
}
