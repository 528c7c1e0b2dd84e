using System;

namespace Welrano.Client.Jms.Impl
{
    /// <summary> 
    /// This util class makes all the work in checking
    /// Message.get<i>Type</i>Property() method calls. It trys to convert
    /// the property value to the given primitive type and returns the value.
    /// If the value can not be properly converted, this util method throws
    /// EPropertyCheckFailed ( EPropertyCheckFailed is runtime exception ). 
    /// 
    /// </summary>
    public class PropertyChecker
    {
        /// <summary> check the given property and try to convert it to booolean.</summary>
        /// <param name="property">: the value to be converted
        /// </param>
        /// <returns> converted value
        /// </returns>
        /// <exception cref="EPropertyCheckFailed">Sonic.Client.Util.EPropertyCheckFailed if the
        /// convertion fails.
        /// </exception>
        public static bool checkBooleanProperty(Object property)
        {
            // A null property reads as false rather than as a failure.
            if (property == null)
                return false;
            if (property is bool)
                return (bool) property;
            // Boolean.Parse ignores case and surrounding white space, so " TRUE " gives true. Any
            // other text throws FormatException, which is not caught here.
            if (property is String)
                return Boolean.Parse((String) property);
            throw new Welrano.Client.Util.EPropertyCheckFailed();
        }

        /// <summary> check the given property and try to convert it to byte.
        /// 
        /// </summary>
        /// <param name="property">value to be converted
        /// </param>
        /// <returns> converted value
        /// </returns>
        /// <exception cref="EPropertyCheckFailed">Sonic.Client.Util.EPropertyCheckFailed if the
        /// convertion fails.
        /// </exception>
        public static byte checkByteProperty(Object property)
        {
            // Null and bad text take different exits. Null ends as FormatException, and unparsable
            // text ends as EPropertyCheckFailed.
            bool isNull = false;
            try
            {
                if (property == null)
                {
                    isNull = true;
                    // Thrown only to reach the catch block, which throws a new FormatException
                    // because isNull is set.
                    throw new System.FormatException("error checking byte property");
                }

                if (property is byte)
                    return (byte) property;
                if (property is String)
                    return Byte.Parse((String) property);
            }
            catch (System.FormatException)
            {
                if (isNull)
                {
                    throw new System.FormatException("number format exception");
                }
            }
            // Reached for types other than byte and string, and also for text that Byte.Parse
            // rejects with FormatException.
            throw new Welrano.Client.Util.EPropertyCheckFailed();
        }

        /// <summary> check the given property and try to convert it to float.
        /// 
        /// </summary>
        /// <param name="property">value to be converted
        /// </param>
        /// <returns> converted value
        /// </returns>
        /// <exception cref="EPropertyCheckFailed">Sonic.Client.Util.EPropertyCheckFailed if the
        /// convertion fails.
        /// </exception>
        public static float checkFloatProperty(Object property)
        {
            try
            {
                // Null escapes as NullReferenceException, since only FormatException is caught.
                if (property == null)
                    throw new NullReferenceException();
                // Only a float is accepted. An int or double property fails even if its value
                // would fit.
                if (property is float)
                    return Convert.ToSingle(property);
                // Single.Parse reads the text using the current culture's number format.
                if (property is String)
                    return (float) Single.Parse((String) property);
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
            catch (FormatException e)
            {
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
        }

        /// <summary> check the given property and try to convert it to double.
        /// 
        /// </summary>
        /// <param name="property">value to be converted
        /// </param>
        /// <returns> converted value
        /// </returns>
        /// <exception cref="EPropertyCheckFailed">Sonic.Client.Util.EPropertyCheckFailed if the
        /// convertion fails.
        /// </exception>
        public static double checkDoubleProperty(Object property)
        {
            try
            {
                if (property == null)
                    throw new NullReferenceException();
                // A float is widened to double, so 0.1f becomes 0.100000001490116 rather than 0.1.
                if (property is double || property is float)
                {
                    double checkProperty;
                    if (property is float)
                    {
                        checkProperty = Convert.ToDouble(property);
                    }
                    else
                    {
                        checkProperty = (double) property;
                    }
                    return checkProperty;
                }
                // Only MessageFormatException is caught below. A FormatException from Double.Parse
                // therefore reaches the caller unchanged rather than as EPropertyCheckFailed.
                if (property is String)
                    return Double.Parse((String) property);
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
            catch (Welrano.Jms.MessageFormatException)
            {
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
        }

        /// <summary> check the given property and try to convert it to int.
        /// 
        /// </summary>
        /// <param name="property">value to be converted
        /// </param>
        /// <returns> converted value
        /// </returns>
        /// <exception cref="EPropertyCheckFailed">Sonic.Client.Util.EPropertyCheckFailed if the
        /// convertion fails.
        /// </exception>
        public static int checkIntProperty(Object property)
        {
            bool isNull = false;
            try
            {
                if (property == null)
                {
                    isNull = true;
                    throw new System.FormatException("number format exception");
                }

                // Narrower integer types are widened. A long is refused even when its value fits,
                // so 5L fails.
                if (property is int || property is short || property is byte)
                    return Convert.ToInt32(property);
                // Text such as "3000000000" makes Int32.Parse throw OverflowException, which
                // passes through uncaught.
                if (property is String)
                    return Int32.Parse((String) property);
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
            catch (System.FormatException e1)
            {
                // Null is reported as FormatException. Unparsable text is reported as
                // EPropertyCheckFailed.
                if (isNull)
                    throw new System.FormatException("number format exception");
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
        }

        /// <summary> check the given property and try to convert it to long.
        /// 
        /// </summary>
        /// <param name="property">value to be converted
        /// </param>
        /// <returns> converted value
        /// </returns>
        /// <exception cref="EPropertyCheckFailed">Sonic.Client.Util.EPropertyCheckFailed if the
        /// convertion fails.
        /// </exception>
        public static long checkLongProperty(Object property)
        {
            bool isNull = false;
            try
            {
                if (property == null)
                {
                    isNull = true;
                    throw new System.FormatException("number format exception");
                }

                // Signed integer types up to long are widened. sbyte, ushort, uint and ulong are
                // not listed and fail.
                if (property is long || property is int || property is short || property is byte)
                    return Convert.ToInt64(property);
                if (property is String)
                    return Int64.Parse((String) property);
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
            catch (System.FormatException e1)
            {
                if (isNull)
                    throw new System.FormatException("number format exception");
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
        }

        /// <summary> check the given property and try to convert it to short.
        /// 
        /// </summary>
        /// <param name="property">value to be converted
        /// </param>
        /// <returns> converted value
        /// </returns>
        /// <exception cref="EPropertyCheckFailed">Sonic.Client.Util.EPropertyCheckFailed if the
        /// convertion fails.
        /// </exception>
        public static short checkShortProperty(Object property)
        {
            bool isNull = false;
            try
            {
                if (property == null)
                {
                    isNull = true;
                    throw new System.FormatException("number format exception");
                }

                // An int is refused even if small, so 7 stored as int fails. The text "40000"
                // overflows Int16 and throws OverflowException.
                if (property is short || property is byte)
                    return Convert.ToInt16(property);
                if (property is String)
                    return Int16.Parse((String) property);
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
            catch (System.FormatException e1)
            {
                if (isNull)
                    throw new System.FormatException("number format exception");
                throw new Welrano.Client.Util.EPropertyCheckFailed();
            }
        }

        /// <summary> chck the given property and try to convert it to String.
        /// 
        /// </summary>
        /// <param name="property">value to be converted
        /// </param>
        /// <returns> converted value
        /// </returns>
        /// <exception cref="EPropertyCheckFailed">Sonic.Client.Util.EPropertyCheckFailed if the
        /// convertion fails.
        /// </exception>
        public static String checkStringProperty(Object property)
        {
            // A null property maps to null, not to a failure.
            if (property == null)
                return null;
            if (property is String)
                return (String) property;
            if (property is bool)
            {
                // Produces lowercase "true" or "false", whereas Convert.ToString on a bool would
                // give "True" or "False".
                return (Convert.ToBoolean(property) ? "true" : "false");
            }
            if (property is byte)
            {
                return Convert.ToString((byte) property);
            }
            if (property is short)
            {
                return Convert.ToString((short) property);
            }
            if (property is long)
            {
                return Convert.ToString((long) property);
            }
            if (property is int)
            {
                return Convert.ToString((int) property);
            }
            if (property is float)
            {
                // Float and double text is formatted with the current culture, so the decimal
                // separator may be a comma.
                return Convert.ToString((float) property);
            }
            if (property is double)
                return Convert.ToString((double) property);
            // Types not listed above, such as char or decimal, end here with
            // NotSupportedException, not EPropertyCheckFailed.
            throw new System.NotSupportedException("other types not supported");
        }
    }
}
