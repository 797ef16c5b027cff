/*
 * Converts non-negative longs and byte arrays to base-62 text and back. Bytes are read as one
 * unsigned big-endian integer and divided by 62 repeatedly. Decoding multiplies back digit by
 * digit and writes minimal big-endian bytes, which the long decoder right-aligns in eight bytes.
 * Leading zero bytes and leading '0' digits are not preserved, so only the numeric value survives
 * a round trip.
 */
using System;
using System.Numerics;
using System.Text;

namespace PLMPerformanceAnalytics.Data.Export
{
	public static class Base62Converter
	{
		private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

		public static string ToBase62String(long value)
		{
			if (value < 0)
				throw new ArgumentOutOfRangeException(nameof(value), "Value must be non-negative.");

			// GetBytes follows machine byte order, so little-endian hosts reverse to big-endian to
			// match the byte encoder; for example, 256 becomes [0,0,0,0,0,0,1,0], is trimmed to
			// [1,0] and encodes as "48" (4*62+8).
			byte[] bytes = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian)
				Array.Reverse(bytes);

			// Remove leading zeros for compact base-62
			bytes = TrimLeadingZeros(bytes);

			return ToBase62String(bytes);
		}

		public static long LongFromBase62String(string base62)
		{
			var decodedBytes = FromBase62String(base62);
			if (decodedBytes.Length > 8)
				throw new OverflowException("Decoded byte array is too long to fit into a long.");

			// Right-aligning restores the high zero bytes that encoding dropped; empty or
			// whitespace input decodes to no bytes and so to 0.
			byte[] padded = new byte[8];
			int offset = padded.Length - decodedBytes.Length;
			Array.Copy(decodedBytes, 0, padded, offset, decodedBytes.Length);

			if (BitConverter.IsLittleEndian)
				Array.Reverse(padded);

			return BitConverter.ToInt64(padded, 0);
		}

		public static string ToBase62String(byte[] bytes)
		{
			if (bytes == null) return null;
			if (bytes.Length == 0) return "";

			BigInteger bigInt = new BigInteger(bytes, isUnsigned: true, isBigEndian: true);
			if (bigInt.IsZero) return "0";

			var sb = new StringBuilder();
			BigInteger base62 = 62;

			while (bigInt > 0)
			{
				bigInt = BigInteger.DivRem(bigInt, base62, out BigInteger remainder);
				// Remainders come out least significant first, so each digit is prepended.
				sb.Insert(0, Digits[(int)remainder]);
			}

			return sb.ToString();
		}

		public static byte[] FromBase62String(string base62)
		{
			if (base62 == null) return null;
			if (string.IsNullOrWhiteSpace(base62)) return Array.Empty<byte>();

			BigInteger bigInt = BigInteger.Zero;
			BigInteger base62Value = 62;

			foreach (char c in base62)
			{
				int index = Digits.IndexOf(c);
				if (index == -1)
					throw new FormatException($"Invalid Base62 character: '{c}'");

				bigInt = bigInt * base62Value + index;
			}

			// The base-256 logarithm can come up one byte short at exact powers of 256: decoding
			// "48" gives 256, the log is 1, one byte is too small, so the retry below allocates
			// two and writes [1,0].
			int byteLength = bigInt.IsZero ? 1 : (int)Math.Ceiling(BigInteger.Log(bigInt, 256));
			byte[] bytes = new byte[byteLength];

			if (!bigInt.TryWriteBytes(bytes, out int bytesWritten, isUnsigned: true, isBigEndian: true))
			{
				bytes = new byte[byteLength + 1];
				bigInt.TryWriteBytes(bytes, out bytesWritten, isUnsigned: true, isBigEndian: true);
			}

			if (bytesWritten != bytes.Length)
			{
				var trimmedBytes = new byte[bytesWritten];
				Array.Copy(bytes, trimmedBytes, bytesWritten);
				return trimmedBytes;
			}

			return bytes;
		}

		private static byte[] TrimLeadingZeros(byte[] bytes)
		{
			int start = 0;
			// Stops before the last byte so an all-zero input keeps one byte, which then encodes
			// as "0".
			while (start < bytes.Length - 1 && bytes[start] == 0)
			{
				start++;
			}

			if (start > 0)
			{
				byte[] trimmed = new byte[bytes.Length - start];
				Array.Copy(bytes, start, trimmed, 0, trimmed.Length);
				return trimmed;
			}

			return bytes;
		}
	}
}
