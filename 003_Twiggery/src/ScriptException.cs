/*
 * Exception for script errors that can carry the start and end positions of the offending text.
 */
using System;

namespace Twiggery
{
	public class ScriptException : Exception
	{
		/// <summary>
		/// -1 means no position was given.
		/// </summary>
		private int startPosition = -1;
		private int endPosition = -1;

		public int StartPosition {
			get {
				return startPosition;
			}
		}

		public int EndPosition {
			get {
				return endPosition;
			}
		}

		public ScriptException(string message) : base (message)
		{
		}

		public ScriptException(string message, int start, int end) : base (message)
		{
			startPosition = start;
			endPosition = end;
		}
	}
}
