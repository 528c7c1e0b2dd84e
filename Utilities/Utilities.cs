using System;
using System.Text;
using System.Configuration;
using System.Reflection;
using System.IO;
using log4net;

namespace mirador.garnovex.utilities
{
    /// <summary>
    /// Provides static methods to provide useful utility functions to be
    /// used by JMS Test Tool and JMS Assertion utilities.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Shared Log4Net Log object for use with log messages from within this
        /// class.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Provides a common time stamp string format.
        /// </summary>
        /// <param name="prefix">
        /// An identifier for the caller or source.
        /// </param>
        /// <param name="str_value">
        /// A string value to be returned in the message.
        /// </param>
        /// <returns>
        /// A string for informational use.
        /// </returns>
        public static String TimeStampString(String prefix, String str_value)
        {
            // Gives "<time>:prefix:value". The time itself contains colons, so splitting on ':'
            // does not isolate the prefix; a null prefix or value adds nothing.
            StringBuilder buffer = new StringBuilder(DateTime.Now.ToString(Constants.TIME_STAMP_FORMAT));
            buffer.Append(":");
            buffer.Append(prefix);
            buffer.Append(":");
            buffer.Append(str_value);
            return buffer.ToString();
        }

        /// <summary>
        /// Used when an exception is sometimes thrown and other times not.
        /// </summary>
        /// <param name="Key">
        /// Key into the ApplicationSettingsBase object.
        /// </param>
        /// <param name="settings">
        /// The ApplicationSettingsBase object to search.
        /// </param>
        /// <returns>
        /// The value retrieved return or null.
        /// </returns>
        public static Object TestValue (String Key, ApplicationSettingsBase settings)
        {
            Object objValue = null;
            try
            {
                // The settings indexer throws for an unknown key; that is swallowed, so null means
                // either missing or stored as null.
                objValue = settings[Key];
            }
            catch { }
            return objValue;
        }
        /// <summary>
        /// Used to get a runtime property value.
        /// </summary>
        /// <param name="instance">
        /// The object to search for property get.
        /// </param>
        /// <param name="name">
        /// The name of the object to retrieve.
        /// </param>
        /// <returns>
        /// The object retrieved or null.
        /// </returns>
        public static Object GetPropertyValue(Object instance, String name)
        {
            try
            {
                // Only a public parameterless method named "get" plus name matches, e.g. "Foo"
                // looks up getFoo(); a missing method returns null without logging.
                MethodInfo mthInfo = instance.GetType().GetMethod("get" + name, new Type[] { });
                if (mthInfo != null)
                {
                    return mthInfo.Invoke(instance, new object[] { });
                }
            }
            catch (Exception e)
            {
                // Failures, including a null instance or a getter that throws, are logged and give
                // null.
                log.Error("Error getting property, " + name + " : ", e);
            }
            return null;
        }

        /// <summary>
        /// Used to create a StreamWriter usable with the WriteToFile method
        /// and the CloseFile method.
        /// </summary>
        /// <param name="filename">
        /// The name of the file to be used.  Should be the fully qualified name,
        /// but can be relative.
        /// </param>
        /// <returns>
        /// The newly created StreamWriter for use with the other two methods.
        /// </returns>
        public static StreamWriter CreateStreamWriter(String filename)
        {
            StreamWriter sw = null;

            try
            {
                // Opens for appending, creating the file if absent, and shares read and write so
                // others can use the file while it is open.
                FileStream fs = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                sw = new StreamWriter(fs);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error creating file :" + e.GetType().Name);
                Console.Error.WriteLine("Error creating file :" + e.Message);
                Console.Error.WriteLine("Error creating file :" + e.StackTrace);
            }
            // Null when opening failed; the error goes to standard error, and callers must check
            // before writing.
            return sw;
        }
        
        /// <summary>
        /// Performs used to write data to a file identified on the CreateStreamWriter
        /// call.
        /// </summary>
        /// <param name="sw">
        /// The result of a CreateStreamWriter call reference.
        /// </param>
        /// <param name="data">
        /// The data to be written.
        /// </param>
        /// <returns>
        /// True if successful.
        /// </returns>
        public static Boolean WriteToFile(StreamWriter sw, String data)
        {
            try
            {
                sw.Write(data);
                // Flushed on every write so the data reaches the file even if the writer is never
                // closed.
                sw.Flush();
                return true;
            }
            catch (Exception e)
            {
                // A null writer also lands here and returns false.
                Console.Error.WriteLine("Error creating file :" + e.GetType().Name);
                Console.Error.WriteLine("Error creating file :" + e.Message);
                Console.Error.WriteLine("Error creating file :" + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Performs used to close out data to a file identified on the CreateStreamWriter
        /// call.
        /// </summary>
        /// <param name="sw">
        /// The result of a CreateStreamWriter call reference.
        /// </param>
        /// <returns>
        /// True if successful.
        /// </returns>
        public static Boolean CloseFile(StreamWriter sw)
        {
            try
            {
                sw.Flush();
                // Closing the writer also closes its FileStream.
                sw.Close();
                return true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error creating file :" + e.GetType().Name);
                Console.Error.WriteLine("Error creating file :" + e.Message);
                Console.Error.WriteLine("Error creating file :" + e.StackTrace);
            }
            return false;
        }
    }
}
