/*
 * Parses key=value lines from a text file into a dictionary, trimming both sides; Read returns the
 * stored value, or null for an absent key.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace BraroRex
{
	class IniFile
	{
		private readonly Dictionary<string, string> pairs = new Dictionary<string, string>();

		public IniFile(string filename)
		{
			using (StreamReader sr = new StreamReader(filename))
			{
				for (; ; )
				{
					String line = sr.ReadLine();

					if (line == null)
						break;

					// Splits at the first '=', so a value may itself contain '='.
					int i = line.IndexOf('=');

					if (i == -1)
						continue;

					String key = line.Substring(0, i).Trim();

					if (key == "")
						continue;

					String value = line.Substring(i + 1).Trim();

					// Later lines override earlier ones, and an empty value deletes the key.
					if (pairs.ContainsKey(key))
					{
						if (value == "")
							pairs.Remove(key);
						else
							pairs[key] = value;
					}
					else if (value != "")
					{
						pairs.Add(key, value);
					}
				}
			}
		}

		public String Read(String key)
		{
			return pairs.ContainsKey(key) ? pairs[key] : null;
		}
	}
}
