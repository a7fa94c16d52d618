/*
 * Offers a logging entry point whose body is empty, so calls to it have no effect.
 */
using System;
using UnityEngine;

namespace aldetor
{
	public class CFLog
	{
		public static void Log(string _message, UnityEngine.Object _context = null)
		{
		}
	}
}
