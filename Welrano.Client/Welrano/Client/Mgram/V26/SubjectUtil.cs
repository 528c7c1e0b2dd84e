using System;
using Welrano.Client.Util;
namespace Welrano.Client.Mgram.V26
{
	/// <summary>
	/// Converts dot-separated subjects into vectors of 32-bit scodes, one per segment, and matches,
	/// intersects and serializes those vectors. "*" and "#" segments become the negative sentinels
	/// below only when wildcard checking is asked for.
	/// </summary>
	public class SubjectUtil
	{
		private SubjectUtil()
		{
		}
		public const bool DEBUG_CRACK_ADDR = false;

		private const int helpTableSize = 512;

		//Scodes that stand for the "*" and "#" wildcard segments
		private const int SCODE_WILD_STAR = -2;
		private const int SCODE_WILD_SHARP = -1;
		
		//Max length of single group name element
		public const int MAX_GROUP_LEN = 64;

		public const string TOPIC_GROUP_OPEN_PREFIX = "[[";
		public const string TOPIC_GROUP_CLOSE_PREFIX = "]]";

		//-- invalid group name, '::' detected
		public const int TOPIC_GROUP_INVALID_ROUTING_COMBINATION = - 1;
		//-- invalid group name, max length exceeded		
		public const int TOPIC_GROUP_NAME_TOO_LONG = - 3;
		//-- invalid group name, invalid characters detected
		public const int TOPIC_GROUP_INVALID_CHARS = - 4;
		//-- invalid group name, incorrect syntax
		public const int TOPIC_GROUP_INVALID_NAME = - 9999;

		//! Well known topic for topic in reply events.
		public const string REPLY_OP = "reply";
		public const int REPLY_SCODE = - 1836570336;
		//! Well known topic for QOP Cache events.
		public const string QOPCACHE_OP = "QopCache";
		public const int QOPCACHE_SCODE = - 434361444;
		//! The well known topic that gets the events bounced out.
		public const string SWIZZLE_OP = "Swizzle";
		public const int SWIZZLE_SCODE = - 54234532;

		private static Util.LongHashTable s_crackTable;
		/// <summary>
		/// Static table from scode to segment text. It is filled only while computeIntersectSubject
		/// runs and is cleared at its end, so that convertVectorToString can rebuild the text.
		/// </summary>
		private static Util.LongHashTable s_mappingTable;
		private static readonly int[] s_helpTable;

		//The group name cannot contain any of these characters
		private static readonly char[] INVALID_GROUP_CHARS = new char[]{'$', '\\', '.', '*', '#', '[', ']'};
		
		public static int[] computeMatchVector(System.String subjectExp, bool checkWilds)
		{
			return computeMatchVector(subjectExp, checkWilds, false);
		}
		
		/// <summary>
		/// Example: "a.*.b" with checkWilds gives [scode("a"), -2, scode("b")]; without checkWilds
		/// the "*" is hashed like any text. Only a segment that is exactly "*" or "#" counts as a
		/// wildcard, so "a*" stays literal. An empty string yields an empty vector, and an empty
		/// segment, as in "a..b", hashes to 0.
		/// </summary>
		private static int[] computeMatchVector(System.String subjectExp, bool checkWilds, bool saveMapping)
		{
			//Similar to computeMatchVector, but records the mapping of
			//the hash code to the actual string in a static table.
			//This is used ONLY during the process of intersecting subjects.

			int cPosition = 0; //current position
			//default capacity of the vector (and automatically growing when
			//necessary.
			int defaultSize = 32;
			int[] expVector = new int[defaultSize];
			//number of entries into the expVector
			int expLen = 0;
			bool endsWithDot = false;
			while (cPosition < subjectExp.Length)
			{
				int nextDotPos = subjectExp.IndexOf((System.Char) '.', cPosition);
				//Reaching the end of the subject renders it to have
				//an invisible dot at the end. This invisible dot is represented
				//by one will blank scode.
				//The invisible dot at the end will later be represented by an extra
                //entry in the expVector.
                if (nextDotPos < 0)
				{
					nextDotPos = subjectExp.Length;
				}
				else if (nextDotPos == subjectExp.Length - 1)
				{
					// A trailing dot adds one extra entry after the loop, left at 0, which is the
					// scode an empty segment gets; e.g. "a." gives [scode("a"), 0].
					endsWithDot = true;
				}

				//See if the array has space for another scode.
                if (expLen == defaultSize)
				{
					//No space; allocate a new array with double the space and
					//then copy the current array to the new array.
                    defaultSize *= 2;
					int[] newVector = new int[defaultSize];
					System.Array.Copy(expVector, 0, newVector, 0, expLen);
					expVector = newVector;
				}

				//If we're looking at segment, the segment is equal to "*", and we want to check
				//for wildcards, then the segment is really a wildcard an not a literal expression.
				if ( checkWilds && subjectExp[cPosition] == '*' && nextDotPos - cPosition == 1) 
				{ 
					expVector[expLen++] = SCODE_WILD_STAR; 
				} 
				else if ( checkWilds && subjectExp[cPosition] == '#' && nextDotPos - cPosition == 1) 
				{ 
					expVector[expLen++] = SCODE_WILD_SHARP; 
				} 
				else 
				{ 
					//Compute the scode for 
					//the current dot segment and append it to the expVector.
					expVector[expLen++] = computeSCode(subjectExp, cPosition, nextDotPos - cPosition, saveMapping); 
				}

				cPosition = nextDotPos + 1; //skip the dot
			}
			
			//Because of the implicit blank segment after the end of the expression,
			//we'll never enter this next conditional if there are not trailing dots (ie., no as in the
			//case that the subject was zero length); therefore, we insert an empty blank scode.
			//If there are trailing dots, the empty scode handles that
			//as well and only a single empty blank scode needs to be added for a sequences of dots.
			if (endsWithDot == true)
			{
				// This may run when the working array is already full. The Math.Min below bounds
				// the copy, and the extra slot in the new array stays 0.
				++expLen;
			}
            
			//Make the hash vector exactly as long as it needs to be to represent the subject.
            int[] newExpVector = new int[expLen];
            System.Array.Copy(expVector, 0, newExpVector, 0, System.Math.Min(expLen, expVector.Length));
			
            return newExpVector;
		}

		/// <summary> Returns true if the match vector "target" is a subset of the match vector "pattern".  
		/// 
		/// </summary>
		public static bool isSubset(int[] target, int[] pattern)
		{
			//This is the simple case.
			if (compareWildVectors(pattern, target, 0, 0) == true)
			{
				return true;
			}
			
			
			//This gets funky since a subset determination can involve left-hand extension of an "#" wildcard 
			//or right-hand extension of an "#" wildcard.  One approach to dealing with this is:
			//
			// 1.  If the first element of the pattern is a "#", strip it off.  Determine if all remaining elements
			//     are "*".  If so, left-hand extend the pattern by 1, place a "#" at the end of the pattern,
			//     and we should have no leading "#".  Do the compare.
			//
			// 2.  If the last element of the pattern is a "#", strip it off.  Determine if all remaining elements
			//     are "*".  If so, right-hand extend the pattern by 1, place a "#" at the start of the pattern,
			//     and we should have no trailing "#".  Do the compare.
			//
			// Note that this entire test is unnecessary unless the pattern has more than one element (1 is the smallest HeaderExp).
			
			if (pattern.Length > 1) {
                // Handles left-hand case
                if ((pattern[0] == SCODE_WILD_SHARP)) {
                    int i;
                    for (i=1; i<pattern.Length; i++) {
                        if (pattern[i] != SCODE_WILD_STAR) {
                            break;
                        }
                    }
                    if (i == pattern.Length) {
                        // Example: pattern [#,*,*] is retried as [*,*,#], and the right-hand case
                        // below turns [*,*,#] into [#,*,*]. Once the left-hand case applies, its
                        // result is returned and the right-hand case is not tried.
                        int[] newpattern = new int[pattern.Length];
                        Array.Copy(pattern, 1, newpattern, 0, pattern.Length - 1);
                        newpattern[newpattern.Length - 1] = SCODE_WILD_SHARP;
                        return compareWildVectors(newpattern, target, 0, 0);
                    }
                }
                if ((pattern[pattern.Length - 1] == SCODE_WILD_SHARP)) {
                    int i;
                    for (i=pattern.Length-2; i >= 0; i--) {
                        if (pattern[i] != SCODE_WILD_STAR) {
                            break;
                        }
                    }
                    if (i == -1) {
                        int[] newpattern = new int[pattern.Length];
                        Array.Copy(pattern, 0, newpattern, 1, pattern.Length - 1);
                        newpattern[0] = SCODE_WILD_SHARP;
                        return compareWildVectors(newpattern, target, 0, 0);
                    }
                }
            }
			return false;
		}

		//Works in conjunction with the subset operator
		
		//!pattern is shorter than target and has a # at the beginning or end
		//this indicates an item with trailing data so just return true when
		//we have mached the whole pattern
		private static bool compareWildVectors(int[] pcode, int[] tcode, int ppos, int tpos)
		{
			//Made it through the subject and the pattern; yay
			if (tpos == tcode.Length)
			{
				// ppos and tpos advance together, so a match needs both vectors used up at the
				// same step. Recursion depth grows with vector length.
				return ppos == pcode.Length;
			}

			//The pattern is complete but the subject is long; bad
			if (ppos == pcode.Length)
			{
				return false;
			}

			//Pattern Scode is wildcard; never match on wildcard
			if (pcode[ppos] == SCODE_WILD_STAR && tcode[tpos] != SCODE_WILD_SHARP)
			{
				// A "*" in the pattern matches exactly one target element, any scode except a "#"
				// in the target.
				ppos++;
				tpos++;
				return compareWildVectors(pcode, tcode, ppos, tpos);

			}
			//Pattern Scode is WildGlob
			else if (pcode[ppos] == SCODE_WILD_SHARP)
			{
				//END SUBJECT EXPRESSION IN WILDGLOB, MATCH ANY REST.
				if (ppos == pcode.Length - 1)
				{
					// The checks above guarantee at least one target element remains here, so a
					// trailing "#" matches one or more remaining elements.
					return !(tpos == tcode.Length);
				}
				
				//WAY TOO COMPLICATED IF WILDGLOB IN MIDDLE OF SUBJEXP
				if (ppos != 0)
				{
					// A "#" that is neither first nor last in the pattern throws
					// EInvalidSubjectSyntax instead of returning false.
					throw new Welrano.Client.SonicSystem.EInvalidSubjectSyntax(Welrano.Client.SonicSystem.prAccessor.getString("STR175"));
				}					
				
				// ppos is 0 here, and since both indexes move in step, tpos is 0 too, so the whole
				// vectors are handed over.
				return compareWildSharps(pcode, tcode);
			}
			else
			{ 
				return (((pcode[ppos++] == tcode[tpos++]) && compareWildVectors(pcode, tcode, ppos, tpos)) ? true : false); 
			}
		}
		

		//if the pattern has a wild sharp at the begining or end, Left and right match respectivly
		//no other rule involved are match all if 1l
		private static bool compareWildSharps(int[] pcode, int[] tcode)
		{
			//if one is ist met the first is met
			//If pattern to is long it cant be ?equal?  I think thats along these lines of reasoning.
			if (pcode.Length > tcode.Length)
			{
				// The leading "#" must cover at least one element, so the pattern may not be
				// longer than the target.
				return false;
			}
			
			//!ned to match one less than whole lenght since the last 
			//! is the wildsharp scode
			int p_i = pcode.Length - 1;
			int t_i = tcode.Length - 1;
			// Compares from the right end and stops before pattern index 0, the "#". Example:
			// pattern [#,b] matches [a,b] and [x,a,b] but not [b].
			for (; p_i > 0 && t_i >= 0; p_i--, t_i--)
			{
				//!if sucessfull, on p, you are at zero after this
				//if they are not equal  and its not a wildstar
				//end the look
				if (pcode[p_i] != tcode[t_i] && (pcode[p_i] != SCODE_WILD_STAR || tcode[t_i] == SCODE_WILD_SHARP))
				{
					break;
				}
			}
			
			//!if i made it to the front
			//true
			return (p_i == 0);
		}
		
		/// <summary>
		/// Reads the layout IntToByte writes: a 2-byte count, then that many 4-byte scodes. Only
		/// scodes are stored, so segments are shown as "[s1].[s2]".
		/// </summary>
		public static string crackDestAddr(byte[] da, int off)
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			int icurr = off + 2;
			int isize = ArrayUtil.readShort(da, off);

			for (int i = 0; i < isize; i++)
			{
				if (i > 0)
				{
					buf.Append('.');
				}
				int scode = ArrayUtil.readInt(da, icurr);
				buf.Append("[" + scode + "]");
				icurr += 4;
			}
			return buf.ToString();
		}

		public static int computeSCode(System.String s, int startPos, int len)
		{
			return computeSCode(s, startPos, len, false);
		}
		
		/// <summary>
		/// Only the first 511 characters count, so longer segments that differ later get the same
		/// scode. a weights characters from the front by powers of 37, b weights them from the
		/// back, and the low 16 bits of each form the result. Example for "ab": a = 97 + 98*37 =
		/// 3723, b = 98 + 97*37 = 3687, result = 3723 | (3687 &lt;&lt; 16). A len of 0 gives 0.
		/// </summary>
		private static int computeSCode(System.String s, int startPos, int len, bool saveMapping)
		{
			//Compute the scode for the "len" characters in the string "s" beginning
			//with the character at index "startPos".
			//The number of characters taken into account is trimmed to the size of the help table.

			int a = 0;
			int b = 0;
			if (len > helpTableSize - 1)
			{
				len = helpTableSize - 1;
			}
			int i = startPos;
			int j = startPos + len - 1;
			
			for (int k = len; k > 0; k--)
			{
				char c = s[i];   //char at start
				char d = s[j];   //char at end
				a += c * s_helpTable[i - startPos];
				b += d * s_helpTable[len - (j - startPos + 1)];
				--j;
				++i;
			}
			
			int result = (a & 0xffff) | ((b & 0xffff) << 16);
			
			if (saveMapping)
			{
				// Keyed by scode; the stored text uses the possibly truncated len.
				s_mappingTable.put(result, (System.Object) s.Substring(startPos, (startPos + len) - startPos));
			}
			
			return result;
		}
		
		public static int[] computeMatchVector(System.String subjectExp)
		{
			return computeMatchVector(subjectExp, false);
		}

		public static int[] convertVarFmtToMatchVector(byte[] subject, int off)
		{
			// The count is read as an unsigned big-endian 16-bit value.
			int len = ((subject[off++] & 0xff) << 8) | (subject[off++] & 0xff);
			int[] addr = new int[len];
			for (int i = 0; i < len; i++)
			{
				addr[i] = ArrayUtil.readInt(subject, off);
				off += 4;
			}
			return addr;
		}

		public static bool Equal(int[] a1, int[] a2)
		{
			if (a1.Length == a2.Length)
			{
				for (int i = a1.Length; i-- > 0; )
				{
					if (a1[i] != a2[i])
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		
		public static byte[] IntToByte(int[] addr)
		{
			int off = 0;
			//! Need room for length of the vector 2 bytes.
			byte[] bufaddr = new byte[(4 * addr.Length) + 2];
			// The length must fit in the 2-byte count; the cast truncates anything larger.
			ArrayUtil.writeShort(bufaddr, off, (short) addr.Length);
			for (int i = 0; i < addr.Length; i++)
			{
				ArrayUtil.writeInt(bufaddr, (i * 4) + 2, addr[i]);
			}
			return bufaddr;
		}
		
		/// <summary>
		/// Returns the most specific subject both expressions accept, or null when there is none.
		/// Example: "#.b" and "a.x.b" pad to [#,#,b] and intersect to "a.x.b". Vectors of different
		/// length intersect only when the shorter one has a leading or trailing "#".
		/// </summary>
		public static System.String computeIntersectSubject(System.String subject1, System.String subject2)
		{
			bool saveMapping = true;
			bool checkWilds = true;
			
			//Get replacers
			int[] subjectVector1 = computeMatchVector(subject1, checkWilds, saveMapping);
			int[] subjectVector2 = computeMatchVector(subject2, checkWilds, saveMapping);
			
			int[] intersectjctVector = null;
			
			//If the vectors are the same length
			if (subjectVector1.Length == subjectVector2.Length)
			{
				intersectjctVector = computeIntersectvVector(subjectVector1, subjectVector2);
			}
            //If one expression has a header wildcard,
			//trim that expression to length of other in order to do the computation
			else if (subjectVector1.Length < subjectVector2.Length)
			{
				if (subjectVector1[0] == SCODE_WILD_SHARP || subjectVector1[subjectVector1.Length - 1] == SCODE_WILD_SHARP)
				{
					intersectjctVector = computeIntersectvVector(padWildSharps(subjectVector1, subjectVector2.Length), subjectVector2);
				}
			}
			else if (subjectVector2.Length < subjectVector1.Length)
			{
				if (subjectVector2[0] == SCODE_WILD_SHARP || subjectVector2[subjectVector2.Length - 1] == SCODE_WILD_SHARP)
				{
					intersectjctVector = computeIntersectvVector(padWildSharps(subjectVector2, subjectVector1.Length), subjectVector1);
				}
			}
			
			//Returns the subject result of the compuataion
			//or null if there is no intersection
			System.String result;
			if (intersectjctVector == null)
			{
				result = null;
			}
			else
			{
				result = convertVectorToString(intersectjctVector);
			}

			// Cleared on every path after conversion, so scodes from one call never resolve text
			// in the next.
			s_mappingTable.clear();

			return result;
		}

		//Called by computeIntersectSubject
		private static int[] computeIntersectvVector(int[] vector1, int[] vector2)
		{
			// Per position, equal scodes are kept, a wildcard yields the other side's element, and
			// two different literals give null. "#" against "*" keeps the "*".
			if (vector2.Length != vector1.Length)
				return null;
			
			int length = vector1.Length;
			int[] intersectionVector = new int[length];
			
			for (int i = 0; i < length; i++)
			{
				if (vector1[i] == vector2[i])
					intersectionVector[i] = vector1[i];
				else if (vector1[i] == SCODE_WILD_SHARP)
					intersectionVector[i] = vector2[i];
				else if (vector2[i] == SCODE_WILD_SHARP)
					intersectionVector[i] = vector1[i];
				else if (vector1[i] == SCODE_WILD_STAR)
					intersectionVector[i] = vector2[i];
				else if (vector2[i] == SCODE_WILD_STAR)
					intersectionVector[i] = vector1[i];
				else
					return null;
			}
			return intersectionVector;
		}
		
		//Called by computeIntersectSubject to pad a "#"s at the begining or end of a subject
		private static int[] padWildSharps(int[] vector, int finalSize)
		{
			// Example: [#,b] padded to 4 becomes [#,#,#,b], and [a,#] becomes [a,#,#,#]. A vector
			// without an end "#", or a finalSize not larger than the vector, comes back unchanged.
			if (finalSize <= vector.Length)
			{
				return vector;
			}
			
			int[] paddedResult = new int[finalSize];
			
			if (vector[0] == SCODE_WILD_SHARP)
			{
				int j = paddedResult.Length - 1;
				int i;
				// Copies from the end; the loop below then fills the first toPad slots with "#".
				for (i = vector.Length - 1; j > 0 && i >= 0; j--, i--)
				{
					paddedResult[j] = vector[i];
				}
				
				int toPad = finalSize - vector.Length;
				
				j = 0;
				//Now iterate until we are toPad away from the end and then start copying
				for (; j < toPad; j++)
				{
					paddedResult[j] = SCODE_WILD_SHARP;
				}
				return paddedResult;
			}
			else if (vector[vector.Length - 1] == SCODE_WILD_SHARP)
			{
				int i = 0;
				//copy the vector
				for (; i < vector.Length; i++)
				{
					paddedResult[i] = vector[i];
				}
				
				i = vector.Length; //This is the start of the empty space for # padding
				
				//Fold the "#" all the way to the end
				//pad with '#'
				for (; i < finalSize; i++)
				{
					paddedResult[i] = SCODE_WILD_SHARP;
				}
				return paddedResult;
			}
			else
			{
				//Not either begining or trailing "#" so don't pad.
				return vector;
			}
		}

		//Called by computeIntersectSubject
		private static System.String convertVectorToString(int[] vector)
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			for (int i = 0; i < vector.Length; i++)
			{
				if (i > 0)
				{
					buf.Append((System.Char) '.');
				}
				
				if (vector[i] == SCODE_WILD_SHARP)
				{
					buf.Append("#");
				}
				else if (vector[i] == SCODE_WILD_STAR)
				{
					buf.Append("*");
				}
				else
				{
					// Literal scodes resolve through s_mappingTable, so this works only while
					// computeIntersectSubject's mapping is still filled.
					buf.Append((System.String) s_mappingTable.get(vector[i]));
				}
			}
			return buf.ToString();
		}

		public static bool isSubset(System.String target, System.String pattern)
		{
			return isSubset(computeMatchVector(target, true), computeMatchVector(pattern, true));
		}
		
		/// <summary>
		/// Returns Mgram.STATUS_OK or one of the negative TOPIC_GROUP_* codes, and subjects not
		/// starting with "[[" are always OK. The checks run in this order, so a name containing
		/// "::" reports the routing code even if it is also too long.
		/// </summary>
		public static int validateGroupName(System.String topicName)
		{
			//See if this is a group:  Group name is prefixed with "[["
			if (!topicName.StartsWith(SubjectUtil.TOPIC_GROUP_OPEN_PREFIX))
			{
				//Not a virtual group
				return (Mgram.STATUS_OK);
			}
			
			//Need to search for last occurrance of "]".  We do this because of the substring
			//command used later; there can be a series of "[" preceding the "]" that ends a group
			int groupEnd = topicName.LastIndexOf(TOPIC_GROUP_CLOSE_PREFIX);
			// Rejects "[[]]..." (empty name, groupEnd 2) and a subject ending in its last "]]",
			// which leaves no topic after the group.
			if (groupEnd <= 2 || ((groupEnd + 2) == topicName.Length))
			{
				//Minimum group name length is 1, max is 64, and we need an extra "]" to
				//close off the group. Thus, the "]" is an earliest char position two positions
				//later than the group begin ("[");  However, if the "]" is the last position
				//in the subject, we also trigger the error condition.
				return (TOPIC_GROUP_INVALID_NAME);
			}
			// Searches the whole subject, not just the group name.
			if (topicName.LastIndexOf("::") != - 1)
			{
				//If two ":" appear in a group name then a topic is also present in the topicName
				//i.e. a group/topic combination where "::" is the separator. If "::" appears in
				//a group name then becomes a invalid character check later but also illegal
				//group/topic combination where "::" is the separator.
				//This would only occur internally within a broker when a group name occurs within a
				//group and this is how the brokers distinguish whether they are receiving a topic
				//with a combination group.
				return ((int) TOPIC_GROUP_INVALID_ROUTING_COMBINATION);
			}
			
			//Take substring of group name (note that group prefix and suffis stay attatched)
			System.String gName = topicName.Substring(2, groupEnd - 2);
			// gName is the text between "[[" and the last "]]"; e.g. "[[g1]]t" gives "g1". Any "["
			// or "]" left inside it fails the character check below.
			if (gName.Length > MAX_GROUP_LEN)
			{
				//group name too long
				return (TOPIC_GROUP_NAME_TOO_LONG);
			}
			
			for (int i = 0; i < INVALID_GROUP_CHARS.Length; i++)
			{
				if (gName.IndexOf(INVALID_GROUP_CHARS[i]) != - 1)
				{
					//group name contains invalid chars
					return (TOPIC_GROUP_INVALID_CHARS);
				}
			}			
			
			return (Mgram.STATUS_OK);
		}
		
		/// <summary>
		/// Returns the whole subject, topic part included, when it starts with "[["; otherwise
		/// null.
		/// </summary>
		public static System.String getSubjectGroup(System.String subject)
		{
			if (subject.StartsWith(SubjectUtil.TOPIC_GROUP_OPEN_PREFIX))
			{
				return subject;
			}
			return null;
		}
		
		/// <summary>
		/// Splits at the first "]]", whereas validateGroupName uses the last one; e.g. "[[g]]t"
		/// gives "t". Subjects without a group come back unchanged.
		/// </summary>
		public static System.String getSubjectTopic(System.String subject)
		{
			int groupEnd = subject.IndexOf(SubjectUtil.TOPIC_GROUP_CLOSE_PREFIX);
			if (groupEnd > 0 && subject.StartsWith(SubjectUtil.TOPIC_GROUP_OPEN_PREFIX) == true)
			{
				return subject.Substring(groupEnd + 2);
			}
			
			return subject;
		}
		
		[STAThread]
		public static void  Main(System.String[] argv)
		{
			new SubjectUtil();
		}
		
		static SubjectUtil()
		{
			// s_helpTable[k] is 37 to the power k. From 37^6 on the products overflow int and wrap
			// in the default unchecked context. This does no harm, because computeSCode keeps only
			// the low 16 bits of its sums.
			s_helpTable = new int[helpTableSize];
			int factor = 1;
			for (int i = 0; i < helpTableSize; i++)
			{
				s_helpTable[i] = factor;
				factor *= 37;
			}
			
			s_mappingTable = new Util.LongHashTable();
		}
	}
}
