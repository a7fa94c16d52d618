/*
 * Evaluates one Catmull-Rom spline segment between start and end, and its derivative, with
 * previous and next as the neighbouring control points and tau setting the tension.
 */
using UnityEngine;

namespace aldetor.util
{
	public class CatmullRom
	{
		/// <summary>
		/// percentComplete runs from 0 to 1. At 0 the four weights are 0, 1, 0, 0, so the result is
		/// start; at 1 they are 0, 0, 1, 0, so the result is end.
		/// </summary>
		public static Vector3 Calc(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float percentComplete, float tau = 0.5f)
		{
			float percentSquared = percentComplete * percentComplete;
			float percentCubed = percentSquared * percentComplete;
			return previous * (-tau * percentCubed + 2f * tau * percentSquared - tau * percentComplete) + start * ((2f - tau) * percentCubed + (tau - 3f) * percentSquared + 1f) + end * ((tau - 2f) * percentCubed + (3f - 2f * tau) * percentSquared + tau * percentComplete) + next * (tau * percentCubed - tau * percentSquared);
		}

		/// <summary>
		/// Each coefficient is the derivative of the matching weight in Calc; at 0 the result is
		/// tau times (end minus previous), the tangent at start.
		/// </summary>
		public static Vector3 CalcDerivative(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float percentComplete, float tau = 0.5f)
		{
			float percentSquared = percentComplete * percentComplete;
			return previous * (-3f * tau * percentSquared + 4f * tau * percentComplete - tau) + start * ((6f - 3f * tau) * percentSquared + (2f * tau - 6f) * percentComplete) + end * ((3f * tau - 6f) * percentSquared + (6f - 4f * tau) * percentComplete + tau) + next * (3f * tau * percentSquared - 2f * tau * percentComplete);
		}
	}
}
