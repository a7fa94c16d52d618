/*
 * BalancingFormula turns a sector number into a balancing value using the kind chosen by
 * FormulaType: closed-form exponential or linear curves built from A, B and C, fitted curves from
 * a coefficient list, a step table or Catmull-Rom spline over sample points, or a direct lookup
 * array. Per-sector exceptions override all of these kinds. Exceptions are stored as a list and
 * rebuilt into a dictionary after deserialization. SectorBalancing is a lazily created singleton
 * that loads SectorBalancingConfig entries in a coroutine and groups them by type. Each query uses
 * the first config whose conditions hold, or the Default one. Its getters return 0 for types with
 * no loaded configs, so InitCo has to finish first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using aldetor.config;
using aldetor.statemachine;

namespace aldetor.balancing
{
	[System.Serializable]
	public class BalancingFormula : ISerializationCallbackReceiver
	{
		public enum BalancingFormulaType
		{
			Exponential = 0,
			Linear = 1,
			Exponential_StartSector = 2,
			Gen_Exponential = 3,
			Gen_Poly3 = 4,
			Gen_Poly2 = 5,
			Gen_Linear = 6,
			Gen_Exponential_Legacy = 7,
			StepTable = 8,
			Spline = 9,
			LookupTable = 10
		};

		[Serializable]
		public class SamplePoint
		{
			public double X;
			public double Y;
		}

		[Serializable]
		public class ExceptionEntry
		{
			public int Sector;
			public double Value;
		}

		/// <summary>
		/// Selects the branch CalculateValue takes. A doubles as the spline's alpha.
		/// </summary>
		public BalancingFormulaType FormulaType = BalancingFormulaType.Exponential;
		public double A;
		public double B;
		public double C;
		public double[] LookupData = null;
		public List<SamplePoint> SamplePoints = new List<SamplePoint>();
		public List<double> Coefficients = new List<double>();
		/// <summary>
		/// The editable form of the exceptions. When it is rebuilt, duplicate sectors keep their
		/// first entry.
		/// </summary>
		public List<ExceptionEntry> serializedExceptions = new List<ExceptionEntry>();
		/// <summary>
		/// Filled from serializedExceptions by UpdateExceptionLookup, because Unity does not
		/// serialize dictionaries.
		/// </summary>
		[NonSerialized]
		public Dictionary<int, double> exceptions = new Dictionary<int, double>();

		/// <summary>
		/// Switching to lookup mode drops both exception collections, so old overrides cannot mask
		/// the new table.
		/// </summary>
		public void SetLookupData(double[] _data)
		{
			LookupData = _data;
			FormulaType = BalancingFormulaType.LookupTable;
			exceptions.Clear();
			serializedExceptions.Clear();
		}

		/// <summary>
		/// Keys become X and values become Y. lookupStepTable picks by largest key, so the order of
		/// the pairs only matters for equal keys.
		/// </summary>
		public void SetStepTableData(List<KeyValuePair<int, double>> _data)
		{
			SamplePoints.Clear();
			for (int i = 0; i < _data.Count; ++i)
			{
				var sample = new BalancingFormula.SamplePoint();
				sample.X = _data[i].Key;
				sample.Y = _data[i].Value;
				SamplePoints.Add(sample);
			}
			FormulaType = BalancingFormulaType.StepTable;
			exceptions.Clear();
			serializedExceptions.Clear();
		}

		/// <summary>
		/// _input is the 1-based sector. x is zero-based for the exponential, linear and step-table
		/// kinds. Exceptions, the lookup table, the coefficient kinds and the spline use _input
		/// unchanged. Example: Exponential with A 10 and B 2 at sector 3 gives x 2 and 10*2^2 = 40.
		/// Exponential_StartSector stays at A until x passes C.
		/// </summary>
		public double CalculateValue(int _input)
		{
			int x = Mathf.Max(0, _input - 1);

			// an exception is same as lookup, not influenced by formula type
			if (exceptions.ContainsKey(_input))
			{
				return exceptions[_input];
			}

			if (FormulaType == BalancingFormulaType.LookupTable)
			{
				if (LookupData != null)
				{
					// The table is indexed by the raw input, so entry 0 belongs to sector 0.
					// Inputs past the end repeat the last entry.
					var index = Math.Max(0, _input);
					if (index < LookupData.Length)
					{
						return LookupData[index];
					}
					return LookupData[LookupData.Length - 1];
				}
				else
				{
					return 0;
				}
			}
			else if (FormulaType == BalancingFormulaType.Exponential)
			{
				// a * b^x
				return A * Math.Pow(B, x);
			}
			else if (FormulaType == BalancingFormulaType.Linear)
			{
				// a + b * x
				return A + (B * x);
			}
			else if (FormulaType == BalancingFormulaType.Exponential_StartSector)
			{
				// a * ((b) ^ (x-c));
				return A * Math.Pow(B, Math.Max(0, x - C));
			}
			else if (FormulaType == BalancingFormulaType.StepTable)
			{
				// Receives the zero-based x, and lookupStepTable adds 1 back, so step keys are
				// compared against the sector number itself.
				return lookupStepTable(x);
			}
			else if (FormulaType == BalancingFormulaType.Gen_Exponential)
			{
				//c[2]*Exp(c[1]*x) + c[0]
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			}
			else if (FormulaType == BalancingFormulaType.Gen_Poly3)
			{
				//c[3]*x^3 + c[2]*x^2 + c[1]*x + c[0]
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			}
			else if (FormulaType == BalancingFormulaType.Gen_Poly2)
			{
				//c[2]*x^2 + c[1]*x + c[0]
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			}
			else if (FormulaType == BalancingFormulaType.Gen_Linear)
			{
				//c[1]*x + c[0]
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			}
			else if (FormulaType == BalancingFormulaType.Gen_Exponential_Legacy)
			{
				//c[1]*c[2]^x + c[0]
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			}
			else if (FormulaType == BalancingFormulaType.Spline)
			{
				// Uses the raw input as the X coordinate on the curve.
				return CalcSpline(_input);
			}

			// Formula types not handled above yield 0.
			return 0;
		}

		/// <summary>
		/// Advances a knot by the distance between two points raised to alpha. Alpha 0 gives
		/// uniform spacing, 0.5 centripetal and 1 chordal. Example: points (0,0) and (3,4) are 5
		/// apart, so with alpha 1 the knot moves by 5.
		/// </summary>
		private double GetT(double t, SamplePoint p0, SamplePoint p1, double _alpha)
		{
			var a = Math.Pow((p1.X - p0.X), 2.0f) + Math.Pow((p1.Y - p0.Y), 2.0f);
			var b = Math.Pow(a, 0.5f);
			var c = Math.Pow(b, _alpha);
			return (c + t);
		}

		/// <summary>
		/// Barry–Goldman pyramid evaluation. _t from 0 to 1 is mapped onto the knot span between t1
		/// and t2, then the code makes three linear blends, two blends of those, and a final blend.
		/// The result is the curve's Y between p1 and p2; X only shapes the knot spacing.
		/// </summary>
		private double evaluateSpline(SamplePoint p0, SamplePoint p1, SamplePoint p2, SamplePoint p3, double _t, double _alpha)
		{
			//t[i] = t[i-1] + ((((p1"."x-p0"."x)^(2))+((p1"."y-p0"."y)^(2)))^(0"."5))^(alpha)
			double t0 = 0;
			double t1 = GetT(t0, p0, p1, _alpha);
			double t2 = GetT(t1, p1, p2, _alpha);
			double t3 = GetT(t2, p2, p3, _alpha);

			double t = t1 + _t * (t2 - t1);

			//    /t2-t    t-t1\      /t3-t    t-t2\
			//A1 = | ---- p0 + ---- p1 |, A2 = | ---- p1 + ---- p2 |,
			//    \t2-t1   t2-t1 /      \t3-t2   t3-t2/

			double A1 = (t1 - t) / (t1 - t0) * p0.Y + (t - t0) / (t1 - t0) * p1.Y;

			double A2 = (t2 - t) / (t2 - t1) * p1.Y + (t - t1) / (t2 - t1) * p2.Y;

			double A3 = (t3 - t) / (t3 - t2) * p2.Y + (t - t2) / (t3 - t2) * p3.Y;

			double B1 = (t2 - t) / (t2 - t0) * A1 + (t - t0) / (t2 - t0) * A2;

			double B2 = (t3 - t) / (t3 - t1) * A2 + (t - t1) / (t3 - t1) * A3;

			double C = (t2 - t) / (t2 - t1) * B1 + (t - t1) / (t2 - t1) * B2;

			return C;
		}

		/// <summary>
		/// Needs at least two points. It scans consecutive pairs in list order for the segment
		/// where X_i &lt;= input &lt; X_{i+1}.
		/// </summary>
		public double CalcSpline(int _input)
		{
			if (SamplePoints.Count < 2)
			{
				// cant do with less than two points
				return 0;
			}

			// in range :D
			int rangeIndex = -1;
			for (int i = 0; i < SamplePoints.Count - 1; ++i)
			{
				if (SamplePoints[i].X <= _input && SamplePoints[i + 1].X > _input)
				{
					rangeIndex = i;
					break;
				}
			}
			if (rangeIndex != -1)
			{
				SamplePoint p0;
				if (rangeIndex > 0)
				{
					p0 = SamplePoints[rangeIndex - 1];
				}
				else
				{
					// The first segment has no left neighbour, so one is mirrored as p1 - (p2 -
					// p1). Example: p1 (1,10) and p2 (5,30) give p0 (-3,-10).
					p0 = new SamplePoint();
					p0.X = SamplePoints[rangeIndex].X - (SamplePoints[rangeIndex + 1].X - SamplePoints[rangeIndex].X);
					p0.Y = SamplePoints[rangeIndex].Y - (SamplePoints[rangeIndex + 1].Y - SamplePoints[rangeIndex].Y);
				}

				SamplePoint p1 = SamplePoints[rangeIndex];
				SamplePoint p2 = SamplePoints[rangeIndex + 1];

				SamplePoint p3;
				// Likewise, the last segment gets a mirrored right neighbour, p2 + (p2 - p1).
				if (rangeIndex + 2 >= SamplePoints.Count)
				{
					p3 = new SamplePoint();
					p3.X = SamplePoints[rangeIndex + 1].X + (SamplePoints[rangeIndex + 1].X - SamplePoints[rangeIndex].X);
					p3.Y = SamplePoints[rangeIndex + 1].Y + (SamplePoints[rangeIndex + 1].Y - SamplePoints[rangeIndex].Y);
				}
				else
				{
					p3 = SamplePoints[rangeIndex + 2];
				}

				// The fraction across the segment: input 3 between X 1 and X 5 gives 0.5.
				var t = (_input - SamplePoints[rangeIndex].X) / (SamplePoints[rangeIndex + 1].X - SamplePoints[rangeIndex].X);

				return evaluateSpline(p0, p1, p2, p3, t, A);
			}
			else
			{
				// outside range
				var rightSample = SamplePoints[SamplePoints.Count - 1].X;
				// Past the last sample, the value continues along the line through the last two
				// points. Example: (5,30) and (9,50) have slope 5, so input 11 gives 60. Inputs
				// before the first sample give 0.
				if (_input >= rightSample)
				{
					var left = SamplePoints[SamplePoints.Count - 2];
					var right = SamplePoints[SamplePoints.Count - 1];

					var m = (right.Y - left.Y) / (right.X - left.X);
					return right.Y + (_input - right.X) * m;
				}
				return 0;
			}
		}

		/// <summary>
		/// x is the raw input. The coefficient count must match GetCoefficientCount exactly or the
		/// result is 0. Example: Gen_Poly2 with [1,2,3] at x 2 gives 3*4 + 2*2 + 1 = 17.
		/// </summary>
		public double CalcWithCoefficients(double[] _coeff, double x)
		{
			if (FormulaType == BalancingFormulaType.Gen_Exponential)
			{
				if (_coeff.Length != GetCoefficientCount())
				{
					return 0;
				}
				return _coeff[2] * Math.Exp(_coeff[1] * x) + _coeff[0];
			}
			else if (FormulaType == BalancingFormulaType.Gen_Exponential_Legacy)
			{
				if (_coeff.Length != GetCoefficientCount())
				{
					return 0;
				}
				return _coeff[1] * Math.Pow(_coeff[2], x) + _coeff[0];
			}
			else if (FormulaType == BalancingFormulaType.Gen_Poly3)
			{
				if (_coeff.Length != GetCoefficientCount())
				{
					return 0;
				}
				return _coeff[3] * x * x * x + _coeff[2] * x * x + _coeff[1] * x + _coeff[0];
			}
			else if (FormulaType == BalancingFormulaType.Gen_Poly2)
			{
				if (_coeff.Length != GetCoefficientCount())
				{
					return 0;
				}
				return _coeff[2] * x * x + _coeff[1] * x + _coeff[0];
			}
			else if (FormulaType == BalancingFormulaType.Gen_Linear)
			{
				if (_coeff.Length != GetCoefficientCount())
				{
					return 0;
				}
				return _coeff[1] * x + _coeff[0];
			}
			return 0;
		}

		/// <summary>
		/// Returns 0 for kinds that take no coefficients.
		/// </summary>
		public int GetCoefficientCount()
		{
			if (FormulaType == BalancingFormulaType.Gen_Exponential)
			{
				return 3;
			}
			else if (FormulaType == BalancingFormulaType.Gen_Exponential_Legacy)
			{
				return 3;
			}
			else if (FormulaType == BalancingFormulaType.Gen_Poly3)
			{
				return 4;
			}
			else if (FormulaType == BalancingFormulaType.Gen_Poly2)
			{
				return 3;
			}
			else if (FormulaType == BalancingFormulaType.Gen_Linear)
			{
				return 2;
			}
			return 0;
		}

		/// <summary>
		/// Returns the Y of the sample with the largest X not above _input + 1, or 0 when there is
		/// none; on equal X the later entry wins. Example: with samples (1,5) and (4,8), input 2
		/// checks against 3 and gives 5, while input 3 checks against 4 and gives 8.
		/// </summary>
		private double lookupStepTable(int _input)
		{
			double lastKeyX = -1;
			double lastValueY = 0;

			for (int i = 0; i < SamplePoints.Count; ++i)
			{
				if (SamplePoints[i].X <= (_input + 1) && lastKeyX <= SamplePoints[i].X)
				{
					lastValueY = SamplePoints[i].Y;
					lastKeyX = SamplePoints[i].X;
				}
			}
			return lastValueY;
		}

		/// <summary>
		/// Sorts SamplePoints by X in place, then returns the first X strictly greater than _input,
		/// or _input itself when no such X exists.
		/// </summary>
		public int GetNextValueChange(int _input)
		{
			double lastKeyX = -1;
			var lastValue = lookupStepTable(_input);
			SamplePoints.Sort((BalancingFormula.SamplePoint _p1, BalancingFormula.SamplePoint _p2) =>
			{
				return _p1.X.CompareTo(_p2.X);
			});
			for (int i = 0; i < SamplePoints.Count; ++i)
			{
				if (SamplePoints[i].X > _input)
				{
					return (int)SamplePoints[i].X;
				}
			}
			return _input;
		}

		/// <summary>
		/// False for the closed-form kinds and the step table. True for the spline, the lookup
		/// table and the coefficient kinds.
		/// </summary>
		public bool SupportsSamplePoints
		{
			get
			{
				return FormulaType != BalancingFormulaType.Exponential
					&& FormulaType != BalancingFormulaType.Exponential_StartSector
					&& FormulaType != BalancingFormulaType.Linear
					&& FormulaType != BalancingFormulaType.StepTable;
			}
		}

		public void OnBeforeSerialize()
		{

		}

		/// <summary>
		/// Unity calls this after loading the fields. Code that edits serializedExceptions at
		/// runtime has to call UpdateExceptionLookup itself.
		/// </summary>
		public void OnAfterDeserialize()
		{
			UpdateExceptionLookup();
		}

		public void UpdateExceptionLookup()
		{
			exceptions.Clear();
			for (int i = 0; i < serializedExceptions.Count; ++i)
			{
				if (!exceptions.ContainsKey(serializedExceptions[i].Sector))
				{
					exceptions.Add(serializedExceptions[i].Sector, serializedExceptions[i].Value);
				}
			}
		}
	}

	public class SectorBalancing
	{
		private static SectorBalancing instance = null;
		public static SectorBalancing Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SectorBalancing();
				}
				return instance;
			}
		}

		/// <summary>
		/// Configs are kept per type in load order, which decides which config GetBalancing matches
		/// first.
		/// </summary>
		private readonly Dictionary<SectorBalancingType, List<SectorBalancingConfig>> balancingConfigs =
			new Dictionary<SectorBalancingType, List<SectorBalancingConfig>>();


		private SectorBalancing()
		{ }

		/// <summary>
		/// Run as a coroutine before any getter is used. Each run appends the loaded configs to the
		/// existing lists.
		/// </summary>
		public IEnumerator InitCo()
		{
			AsyncConfigLoader<SectorBalancingConfig> configLoader = new AsyncConfigLoader<SectorBalancingConfig>();
			yield return configLoader.LoadCo();
			SectorBalancingConfig[] configs = configLoader.Data;

			for (int i = 0; i < configs.Length; ++i)
			{
				if (!balancingConfigs.ContainsKey(configs[i].BalancingType))
				{
					balancingConfigs.Add(configs[i].BalancingType, new List<SectorBalancingConfig>());
				}
				balancingConfigs[configs[i].BalancingType].Add(configs[i]);
			}
		}

		/// <summary>
		/// The first config whose conditions evaluate true wins. If none match, the last
		/// Default-flagged config is returned, or null when there is none.
		/// </summary>
		private SectorBalancingConfig GetBalancing(SectorBalancingType _type)
		{
			if (balancingConfigs.ContainsKey(_type))
			{
				var configs = balancingConfigs[_type];

				SectorBalancingConfig defaultConfig = null;
				for (int i = 0; i < configs.Count; ++i)
				{
					var config = configs[i];
					if (config.Default)
					{
						defaultConfig = config;
					}

					if (config.Conditions.Evaluate(null))
					{
						return config;
					}
				}

				return defaultConfig;
			}
			return null;
		}

		public int GetEnemyCountForSector(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.EnemyCount))
			{
				// The int cast truncates, so 7.9 becomes 7.
				var val = (int)GetBalancing(SectorBalancingType.EnemyCount).Balancing.CalculateValue(_sector);

				return val;
			}

			return 0;
		}

		public double GetEnemyHealth(int _sector)
		{
			// The curve is read at sector - 5, but never below 1, and then scaled by
			// LevelHealthFactor. Sector 11 reads entry 6, and sectors up to 6 all read entry 1.
			if (balancingConfigs.ContainsKey(SectorBalancingType.BossHealth))
			{
				// SectorBalancingType.BossHealth specifies the health values at level 6
				return GetBalancing(SectorBalancingType.BossHealth).Balancing.CalculateValue(Mathf.Max(1, (_sector - 5))) * GlobalConfig.Instance.SectorConfig.LevelHealthFactor;
			}
			return 0;
		}

		public double GetEnemyCredits(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.EnemyCredits))
			{
				var val = GetBalancing(SectorBalancingType.EnemyCredits).Balancing.CalculateValue(_sector);
				int enemyCount = GetEnemyCountForSector(_sector);
				// Spreads the sector's total credits over its enemies, so 120 credits and 8
				// enemies give 15 each.
				return val / (double)enemyCount;
			}

			return 0;
		}

		public double GetEnemyDPS(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.BossDPS))
			{
				return GetBalancing(SectorBalancingType.BossDPS).Balancing.CalculateValue(_sector) * GlobalConfig.Instance.SectorConfig.LevelDPSFactor;
			}
			return 0;
		}
		/// <summary>
		/// Reads the same BossDPS curve as GetEnemyDPS; only the scaling factor from the sector
		/// config differs.
		/// </summary>
		public double GetEnemyDamage(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.BossDPS))
			{
				return GetBalancing(SectorBalancingType.BossDPS).Balancing.CalculateValue(_sector) * GlobalConfig.Instance.SectorConfig.LevelDamageFactor;
			}
			return 0;
		}
		public bool HasBoss(int _sector)
		{
			return CommandGroupHelper.Instance.HasBoss(_sector);
		}
		/// <summary>
		/// Adds DarkMatter values from this sector down to just after the previous boss sector.
		/// Example: with bosses at 5 and 10, sector 10 sums sectors 10, 9, 8, 7 and 6. With no
		/// earlier boss, the sum runs down to sector 1.
		/// </summary>
		public double GetBossDarkMatter(int _sector)
		{
			if (!HasBoss(_sector))
				return 0;

			double total = 0;
			var dmBalancing = GetGenericBalancing(SectorBalancingType.DarkMatter);
			while (_sector > 0)
			{
				total += dmBalancing.CalculateValue(_sector);
				--_sector;
				if (HasBoss(_sector))
				{
					// current sector is boss, breaking out
					break;
				}
			}
			return total;
		}
		public int GetNextBossSector(int _sector)
		{
			// Looks ahead at most 9 sectors. A result of 0 means no boss was found in that window.
			for (int i = 1; i < 10; ++i)
			{
				if (HasBoss(_sector + i))
				{
					return _sector + i;
				}
			}
			return 0;
		}

		public CommandGroup GetBoss(int _sector)
		{
			return CommandGroupHelper.Instance.GetBossGroup(_sector);
		}

		public double GetBossDPS(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.BossDPS))
			{
				var val = GetBalancing(SectorBalancingType.BossDPS).Balancing.CalculateValue(_sector);

				// Players in these two A/B groups get a quarter of the boss DPS.
				if (GameContext.Instance.ABGroup == "tutorial_v13_test_easy"
					|| GameContext.Instance.ABGroup == "tutorial_v14_test_easy")
				{
					val = val * 0.25;
				}

				return val;
			}
			return 0.0;
		}

		public double GetBossHealth(int _sector)
		{
			if (balancingConfigs.ContainsKey(SectorBalancingType.BossHealth))
			{
				float factor = 1;
				// For these A/B groups, boss health scales from 0.2 at sector 0 up to full at
				// sector 100 and beyond. Example: sector 50 gives a factor of 0.6.
				if (GameContext.Instance.ABGroup == "gameplay_v11_test" || GameContext.Instance.ABGroup == "gameplay_v11_test_buttons")
				{
					float t = _sector / 100.0f;
					t = Mathf.Clamp01(t);
					factor = Mathf.Lerp(0.2f, 1, t);
				}

				var val = GetBalancing(SectorBalancingType.BossHealth).Balancing.CalculateValue(_sector) * factor;

				return val;
			}
			return 0.0;
		}

		/// <summary>
		/// Returns the computed value, or 0 when the type has no configs. The overload below
		/// returns the formula itself, or null.
		/// </summary>
		public double GetGenericBalancing(SectorBalancingType _type, int _value)
		{
			if (balancingConfigs.ContainsKey(_type))
			{
				return GetBalancing(_type).Balancing.CalculateValue(_value);
			}
			return 0.0;
		}

		public BalancingFormula GetGenericBalancing(SectorBalancingType _type)
		{
			if (balancingConfigs.ContainsKey(_type))
			{
				return GetBalancing(_type).Balancing;
			}
			return null;
		}
	}
}
