namespace Welrano.Client.Util
{
    /// <summary> This class provides helper methods to determine the memory consumption
    /// of a java object/class.
    ///
    /// </summary>
    public class MemoryUtil
	{
		/// <summary> This method estimates the size of a class by calculating the number
		/// of bytes required to store the attributes of that class. It does not take into
		/// account if the bits are packed in a word or not.
		/// </summary>
		/// <param name="c">a Class object that should be measured for total space requirements.
		/// </param>
		/// <returns> a int specifying the size of the class's
		/// @since 		1.2
		/// </returns>
		public static int estimateBaseSize(System.Type c)
		{
            // Only fields declared on this type count; DeclaredOnly leaves inherited fields out.
            System.Reflection.FieldInfo[] a = c.GetFields(System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.DeclaredOnly);
            
			
			int size = 0;

            for (int i = 0; i < a.Length; i++)
            {
                System.Reflection.FieldInfo element = a[i];
                System.Type fieldType = element.FieldType;

                // Every non-primitive field, references and structs alike, counts as 4 bytes. For
                // example, one int, one long and one string field give 4 + 8 + 4 = 16.
                if ((fieldType.IsPrimitive) && (!element.IsStatic))
                {
                    // Primitives not listed here, such as char, float or double, add nothing and
                    // are only reported on standard error.
                    if (fieldType.FullName.Equals("int") || fieldType.FullName.Equals("System.Int32"))
                        size += 4;
                    else if (fieldType.FullName.Equals("short") || fieldType.FullName.Equals("System.Int16"))
                        size += 2;
                    else if (fieldType.FullName.Equals("boolean") || fieldType.FullName.Equals("System.Boolean"))
                        size += 1;
                    else if (fieldType.FullName.Equals("long") || fieldType.FullName.Equals("System.Int64"))
                        size += 8;
                    else if (fieldType.FullName.Equals("byte") || fieldType.FullName.Equals("System.Byte"))
                        size += 1;
                    else if (fieldType.FullName.Equals("byte") || fieldType.FullName.Equals("System.SByte"))
                        size += 1;
                    else
                        System.Console.Error.WriteLine("Unknown name: " + fieldType.FullName);
                }
                else
                    size += 4;
            }

            return size;
		}
	}
}
