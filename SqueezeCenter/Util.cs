/*
 * Decodes percent-escaped text by collecting raw bytes and reading them as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqueezeCenter
{
	public static class Util
	{
		public static string UriDecode (string s)
		{
			int i = 0;
			List<byte> buffer = new List<byte> (s.Length);
			while (i < s.Length) {
				if (s[i] == '%') {
					// A '%' without two following characters stops decoding and drops the rest.
					if (i + 2 < s.Length) {
						// Non-hex digits make Byte.Parse throw FormatException.
						buffer.Add (Byte.Parse (s.Substring (i + 1, 2), NumberStyles.HexNumber));
						i += 3;
					} else {
						break;
					}
				} else {
					buffer.Add ((byte)s[i++]);
				}
			}
			return Encoding.UTF8.GetString (buffer.ToArray ());
		}
	}
}
