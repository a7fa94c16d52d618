/*
 * Helper types for the JsonUtility form of transactions. TransactionV1Json holds the fields shared
 * by every transaction, jsonlong carries 64-bit values as two 32-bit ints, and the pair classes
 * stand in for dictionary entries.
 */
using System;

namespace aldetor.transaction
{
	[Serializable]
	public class jsonlong
	{
		public int h;
		public int l;
		public int u;

		public jsonlong() {}

		/// <summary>
		/// Splits the value into its high and low 32 bits, e.g. 0x0000000100000002 gives h=1, l=2.
		/// u marks which overload was used.
		/// </summary>
		public static jsonlong From(ulong _val)
		{
			return new jsonlong(){h = (int)((_val>>32) & 0xffffffff), l = (int)(_val & 0xffffffff), u = 1};
		}
		public static jsonlong From(long _val)
		{
			return new jsonlong(){h = (int)((_val>>32) & 0xffffffff), l = (int)(_val & 0xffffffff), u = 0};
		}

		public bool Unsigned{get{return this.u == 1;}}
		public long LongValue
		{
			get
			{
				// The masks undo sign extension of the int halves; without them, l=-1 would set
				// all 64 bits. From(-1L) gives h=l=-1 and reads back as -1 here, or as
				// 18446744073709551615 through ULongValue.
				long res = 0;
				res |= (this.h & 0xffffffffL) << 32;
				res |= this.l & 0xffffffffL;
				return res;
			}
		}
		public ulong ULongValue
		{
			get
			{
				ulong res = 0;
				res |= (((ulong)this.h) & 0xffffffffUL) << 32;
				res |= (ulong)this.l & 0xffffffffUL;
				return res;
			}
		}
	}

	[Serializable]
	public class TransactionV1Json
	{
		public int		cmd;
		public jsonlong	db;

		public jsonlong	ts;
		public string	gv;
		public string	gh;

		/// <summary>
		/// Which From overload runs, and so the value of u, follows the declared types of DBVersion
		/// and Timestamp.
		/// </summary>
		public TransactionV1Json(TransactionV1 _transaction)
		{
			this.cmd	= (int)TransactionV1Manager.GetTypeOfTransaction(_transaction);
			this.db		= jsonlong.From(_transaction.DBVersion);
			this.ts		= jsonlong.From(_transaction.Timestamp);
			this.gv		= _transaction.GameVersion;
			this.gh		= _transaction.GameHash;
		}
	}

	[Serializable]
	public class jsonIntInt
	{
		public int k;
		public int v;
		public jsonIntInt(int _k, int _v) { k = _k; v = _v; }
	}
	[Serializable]
	public class jsonIntString
	{
		public int k;
		public string v;
		public jsonIntString(int _k, string _v) { k = _k; v = _v; }
	}
	[Serializable]
	public class jsonStringString
	{
		public string k;
		public string v;
		public jsonStringString(string _k, string _v) { k = _k; v = _v; }
	}
	[Serializable]
	public class jsonStringInt
	{
		public string k;
		public int v;
		public jsonStringInt(string _k, int _v) { k = _k; v = _v; }
	}
	[Serializable]
	public class jsonIntDouble
	{
		public int k;
		public double v;
		public jsonIntDouble(int _k, double _v) { k = _k; v = _v; }
	}
}
