/*
 * Converts between .NET strings and UTF-8 byte buffers for native calls. GetNTBSCount sizes a
 * zero-terminated buffer, GetNTBS fills it, and GetString decodes a given byte count, which should
 * not include the terminator.
 */
using System.Diagnostics;
using System.Text;

namespace live2d.Euclid.SDKUnity.Native {
	[DebuggerNonUserCode, DebuggerStepThrough]
	internal static class StringUtil {

		private static readonly UTF8Encoding enc = new UTF8Encoding();

	    public static int GetNTBSCount(string str) {
	        // Adds one byte for the trailing zero, so "ab" needs 3 bytes.
	        return enc.GetByteCount(str) + 1;
	    }

	    public static unsafe void GetNTBS(string str, byte* bytes, int byteCount) {
	        fixed(char* pstr = str) {
	            enc.GetBytes(pstr, str.Length, bytes, byteCount - 1);
	            // The encoder fills at most byteCount - 1 bytes, leaving the last one for the
	            // zero.
	            bytes[byteCount - 1] = 0;
	        }
	    }

	    public static unsafe string GetString(
	            byte* bytes, 
	            int byteCount) {

	        int charCount = enc.GetCharCount(bytes, byteCount);
	        string str = new string('\0', charCount);
	        
	        fixed(char* pstr = str) {
	            enc.GetChars(bytes, byteCount, pstr, charCount);
	        }
	       
	        return str;
	    }

	    public static string GetString(byte[] bytes) {
	        return enc.GetString(bytes);
	    }

	}
}
