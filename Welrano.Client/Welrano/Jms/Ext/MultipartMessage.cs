namespace Welrano.Jms.Ext
{
    /**
     * A multipart message. The <CODE>JMSType</CODE> message header field
     * must be set to <CODE>x-sonicmq-multipart</CODE>.
     * <p>
     * The body of a multipart message consists of multiple message parts.
     * Each part contains a set of MIME headers and immediate data or a JMS
     * message.
     * <p>
     * You may add, remove, and retrieve multipart message parts as need, but you
     * must call <CODE>clearReadOnly()</CODE> to before adding or removing
     * message parts when using a multipart message received.
     * <p>
     * The default message body is an empty multipart message.
     * There is no default MIME content ID.
     *
     * @see Welrano.Jms.Ext.Constants.EXTENDED_TYPE_VALUE
     */
    public interface MultipartMessage : Message, Welrano.Jms.Message
    {
        /**
         * Gets the number of parts in this multipart message.
         * @return the number of message parts
         */
        int getPartCount();

        /**
         * Gets the name of the SOAP profile used in this multipart message.
         * @return the SOAP profile name; or null if the SOAP profile isn't used
         */
        string getProfileName();

        /**
         * Gets the part in this multipart message with the specified index.
         * @param part the zero-based index of the part in this multipart message
         * @return the part
         */
        Part getPart(int index);

        /**
         * Gets the part in this multipart message with the specified content ID.
         * @param partName the MIME part ID
         * @return the part; or null if no matches values are found
         */
        Part getPart(string cid);

        /**
         * Returns whether the part in this multipart message with the specified content ID
         * exists.
         * @param cid the content ID of the part
         * @return <CODE>true</CODE> if the specified part exists; otherwise, <CODE>false<CODE>
         */
        bool doesPartExist(string cid);

        /**
         * Gets the message from the part with the specified index.
         * @param part the zero-based index of the part in this multipart message
         * @return the JMS message
         */
        Welrano.Jms.Message getMessageFromPart(int index);

        /**
         * Gets the message from the part with the specified content ID.
         * @param cid the content ID of the part
         * @return the JMS message
         */
        Welrano.Jms.Message getMessageFromPart(string cid);

        /**
         * Gets whether the part with the specified index contains a JMS message.
         * @param part the zero-based index of the part in this multipart message
         * @return <CODE>true</CODE> if the specified part contains a JMS message;
         * otherwise, <CODE>false<CODE>
         */
        bool isMessagePart(int index);

        /**
         * Gets whether the part with the specified content ID contains a JMS message.
         * @param cid the content ID of the part
         * @return <CODE>true</CODE> if the specified part contains a JMS message;
         * otherwise, <CODE>false<CODE>
         */
        bool isMessagePart(string cid);

        /**
         * Removes the part from this multipart message with the specified index.
         * @part the zero-based index of the part in this multipart message
         */
        void removePart(int index);

        /**
         * Removes the part from this multipart message with the specified content ID.
         * @param cid the content ID of the part
         */
        void removePart(string cid);

        /**
         * Adds a part to this multipart message.
         * @param part the part to add
         */
        void addPart(Part part);

        /**
         * Creates a part suitable for this multipart message.
         * @return the part
         */
        Part createPart();

        /**
         * Creates a part suitable for this multipart message with the given object
         * as its initial content.
         * @param object the initial content of the part
         * @param type the MIME content type value
         * @return the part
         */
        Part createPart(object obj, string type);

        /**
         * Creates a part suitable for this multipart message with the given JMS
         * message as its initial content.
         * @param message the JMS message to use as its initial content
         * @return the part
         */
        Part createMessagePart(Welrano.Jms.Message message);

        /**
         * Clears the read-only state of this multipart message, so that you may
         * add and remove message parts.
         */
        void clearReadOnly();
    }
}
