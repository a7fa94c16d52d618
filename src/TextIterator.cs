/*
 * Reveals rich text one step at a time, for a typewriter effect. Each call to next appends either
 * one character or a whole tag to current. Opening tag names are pushed onto commandStack and
 * closing tags pop them. Current then adds closing tags for every tag still open, so the partial
 * string stays balanced.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace aldetor
{
	public class TextIterator
	{
		private string text;

		private int idx;

		private List<string> commandStack = new List<string>();

		private StringBuilder current = new StringBuilder();

		private bool endReached;

		/// <summary>
		/// Example: after reading "&lt;color=red&gt;Hi" the stack holds "color", so Current returns
		/// "&lt;color=red&gt;Hi&lt;/color&gt;".
		/// </summary>
		public string Current
		{
			get
			{
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = this.commandStack.Count - 1; i >= 0; i--)
				{
					stringBuilder.Append("</");
					stringBuilder.Append(this.commandStack[i]);
					stringBuilder.Append(">");
				}
				return this.current.ToString() + stringBuilder.ToString();
			}
		}

		public bool EndReached
		{
			get
			{
				return this.endReached;
			}
		}

		public TextIterator(string _text)
		{
			this.text = _text;
			this.idx = 0;
			this.endReached = false;
		}

		/// <summary>
		/// A whole tag counts as a single step. Once idx reaches the end of the text, next returns
		/// false and sets EndReached.
		/// </summary>
		public bool next()
		{
			if (this.idx < this.text.Length)
			{
				string step = this.text.Substring(this.idx, 1);
				if (step.Equals("<"))
				{
					if (this.text.Substring(this.idx + 1, 1).Equals("/"))
					{
						int closingTagEnd = this.text.IndexOf(">", this.idx);
						// Takes the tag up to and including the '>'.
						step = this.text.Substring(this.idx, Mathf.Min(this.text.Length, closingTagEnd + 1) - this.idx);
						this.current.Append(step);
						this.idx = closingTagEnd + 1;
						// Pops the most recently opened tag name; the name inside the closing tag
						// is not read.
						this.commandStack.RemoveAt(this.commandStack.Count - 1);
					}
					else
					{
						// The tag name is the text between '<' and the next '=', so an opening tag
						// is expected to carry a value, such as size=20.
						string tagName = this.text.Substring(this.idx + 1, this.text.IndexOf("=", this.idx) - this.idx - 1);
						this.commandStack.Add(tagName);
						int openingTagEnd = this.text.IndexOf(">", this.idx);
						// Like the closing branch, this takes the tag up to and including the '>'.
						step = this.text.Substring(this.idx, openingTagEnd - this.idx + 1);
						this.current.Append(step);
						this.idx = openingTagEnd + 1;
					}
				}
				else
				{
					this.current.Append(step);
					this.idx++;
				}
				this.endReached = false;
				return true;
			}
			this.endReached = true;
			return false;
		}
	}
}
