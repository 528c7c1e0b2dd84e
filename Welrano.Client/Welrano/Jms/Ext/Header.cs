using System.Collections;
namespace Welrano.Jms.Ext
{
    /**
     * A multipart message MIME header.
     */
    public interface Header
    {
        /**
         * Gets the MIME content ID.
         * @return the content ID
         */
        string getContentId();

        /**
         * Sets the MIME content ID.
         * @param cid the content ID
         */
        void setContentId(string cid);

        /**
         * Gets the MIME content type.
         * @return the content type
         */
        string getContentType();

        /**
         * Sets the MIME content type.
         * @param type the content type
         */
        void setContentType(string type);

        /**
         * Gets the names of the MIME headers that have custom values.
         * @return an enumeration of the header names
         */
        IEnumerator getHeaderFieldNames();

        /**
         * Gets the value of the named MIME header.
         * @param name the header name
         * @return the header value; or null if the specified header doesn't exist
         */
        string getHeaderField(string name);

        /**
         * Gets the value of the named MIME header.
         * @param name the header name
         * @param val the default value to return if the header isn't found
         * @return the header value
         */
        string getHeaderField(string name, string val);

        /**
         * Sets the value of the named MIME header. If the named header already
         * exists, its value is overwritten.
         * @param name the header name
         * @param val the header value
         */
        void setHeaderField(string name, string val);

        /**
         * Removes the named MIME header.
         * @param name the header name
         */
        void removeHeaderField(string name);

        /**
         * Removes all MIME headers.
         */
        void removeAllHeaders();
    }
}
