/*
 * Converts arrays element by element between signed bytes, bytes, chars, strings and boxed
 * objects. It also writes an exception's stack trace to a writer and builds an object through its
 * public parameterless constructor.
 */
using System;
using System.Reflection;

public class SupportClass
{

    /// <summary>
    /// Writes only the StackTrace text, without message or type name, and flushes so it reaches the
    /// stream at once.
    /// </summary>
    public static void WriteStackTrace(System.Exception throwable, System.IO.TextWriter stream)
    {
        stream.Write(throwable.StackTrace);
        stream.Flush();
    }

    public static char[] ToCharArray(sbyte[] sByteArray)
    {
        char[] charArray = new char[sByteArray.Length];
        // Casting through byte first maps negatives to 128–255, so -1 becomes U+00FF rather than
        // the sign-extended U+FFFF.
        for (int index = 0; index < sByteArray.Length; index++)
            charArray[index] = (char)(byte)sByteArray[index];
        return charArray;
    }

    public static char[] ToCharArray(byte[] byteArray)
    {
        char[] charArray = new char[byteArray.Length];
        byteArray.CopyTo(charArray, 0);
        return charArray;
    }

    public static byte[] ToByteArray(sbyte[] sbyteArray)
    {
        byte[] byteArray = new byte[sbyteArray.Length];
        // The cast keeps the bit pattern: -1 becomes 255, -128 becomes 128.
        for (int index = 0; index < sbyteArray.Length; index++)
            byteArray[index] = (byte)sbyteArray[index];
        return byteArray;
    }

    public static byte[] ToByteArray(string sourceString)
    {
        byte[] byteArray = new byte[sourceString.Length];
        // In the default unchecked context only the low eight bits survive, so 'A' (65) gives 65
        // but U+0141 (321) also gives 65.
        for (int index = 0; index < sourceString.Length; index++)
            byteArray[index] = (byte)sourceString[index];
        return byteArray;
    }

    public static byte[] ToByteArray(object[] tempObjectArray)
    {
        byte[] byteArray = new byte[tempObjectArray.Length];
        // This unboxes, so only boxed byte elements work; a boxed int or a null element throws.
        for (int index = 0; index < tempObjectArray.Length; index++)
            byteArray[index] = (byte)tempObjectArray[index];
        return byteArray;
    }

    public static Object CreateNewInstance(System.Type classType)
    {
        Object instance = null;
        Type[] types = new Type[] {};

        // Check if the class has a zero-parameter constructor
        ConstructorInfo[] constructors = null;
        // GetConstructors returns public instance constructors only, so a type with none throws
        // UnauthorizedAccessException.
        constructors = classType.GetConstructors();
        if (constructors.Length == 0)
            throw new System.UnauthorizedAccessException();

        // Stops at the first parameterless constructor and invokes it. If the last constructor
        // still takes parameters, MethodAccessException is thrown. Example: constructors (int)
        // then () skips index 0 and invokes index 1.
        for (int i = 0; i < constructors.Length; i++)
        {
            ParameterInfo[] parameters = ((MethodBase)constructors[i]).GetParameters();
            if (parameters.Length == 0)
            {
                ConstructorInfo con = classType.GetConstructor(types);
                Object[] paramsArray = new Object[]{}; 
                instance = con.Invoke(paramsArray);
                break;
            }
            else
                if (i == constructors.Length - 1) // All constructors checked 
                throw new System.MethodAccessException();
        }

        return instance;
    }
}
