namespace aldetor.util
{
	/// <summary>
	/// The double counterpart of ValueEasing, for values such as credits that outgrow a float.
	/// Current is _from until the first Increase and exactly _to once EndReached is true. A
	/// duration of zero or less ends at once.
	/// </summary>
	public class DoubleEasing
	{
		private double from;
		private double to;
		private double duration;
		private double elapsed;
		private double current;
		private EasingDoubleEquationDelegate easingEquation;

		public DoubleEasing(double _from, double _to, double _duration, SplineEasing _easing)
		{
			this.from = _from;
			this.to = _to;
			this.duration = _duration;
			this.elapsed = 0.0;
			this.easingEquation = EasingEquations.GetDoubleEquation(_easing);
			this.current = this.EndReached ? _to : _from;
		}

		public double Current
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
		public void Increase(double _delta)
		{
			if (_delta > 0.0)
			{
				this.elapsed += _delta;
			}
			if (this.EndReached)
			{
				this.elapsed = System.Math.Max(this.duration, 0.0);
				this.current = this.to;
			}
			else
			{
				this.current = this.easingEquation(this.elapsed, this.from, this.to - this.from, this.duration);
			}
		}
	}
}
