using UnityEngine;

namespace aldetor.util
{
	public class CatmullRom
	{
		/// <summary>
		/// tau 0.5 gives the standard Catmull-Rom; t 0 returns start and t 1 returns end.
		/// </summary>
		public static Vector3 Calc(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float percentComplete, float tau = 0.5f)
		{
			float num = percentComplete * percentComplete;
			float num2 = num * percentComplete;
			return previous * (-tau * num2 + 2f * tau * num - tau * percentComplete) + start * ((2f - tau) * num2 + (tau - 3f) * num + 1f) + end * ((tau - 2f) * num2 + (3f - 2f * tau) * num + tau * percentComplete) + next * (tau * num2 - tau * num);
		}

		/// <summary>
		/// The analytic derivative of Calc with respect to percentComplete, which gives the tangent
		/// direction.
		/// </summary>
		public static Vector3 CalcDerivative(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float percentComplete, float tau = 0.5f)
		{
			float num = percentComplete * percentComplete;
			return previous * (-3f * tau * num + 4f * tau * percentComplete - tau) + start * ((6f - 3f * tau) * num + (2f * tau - 6f) * percentComplete) + end * ((3f * tau - 6f) * num + (6f - 4f * tau) * percentComplete + tau) + next * (3f * tau * num - 2f * tau * percentComplete);
		}
	}
}
